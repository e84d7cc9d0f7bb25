// Stand-in of the game's API server, the gacha (summons): the player's gacha records, a gacha's
// prize table by step, the single and ten-shot draws, and the stories of the units drawn
// (GachaProxy, StoryProxy.StoryScenes).
// A gacha (masters.json gacha_masters) is paid in its currency item: money (kind 6) from the
// player's money, power (kind 3) from the free power first, then the paid, any other item from the
// inventory; a gacha with a free_count gives that many single draws a day free, FREE_INTERVAL
// minutes apart. Prizes are picked by weight from the step's table (gacha_step_masters): an item of
// kind 120 is its shikihime as a new unit (with the costume of avatar_code, or the costume's points
// when the player already has it), a key ring item a new key ring, anything else the item. The
// player's gacha records, key rings and costumes are kept under "gachas", "key_rings" and "avatars".
// The stories are stories.json "stories" by code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        const int ITEM_KIND_KEY_RING = 1;
        const int ITEM_KIND_AVATAR_SOUL = 20;
        const int ITEM_KIND_SHIKIHIME = 120;

        /// <summary>Minutes between two free draws, as the client counts them (GachaMasterVO.FREE_GACHA_INTERVAL).</summary>
        const int FREE_INTERVAL = 10;
        const int TEN_SHOT = 10;

        void AddGachaRoutes()
        {
            // GachaProxy.UpdateGachaInfos: the player's record of every gacha drawn.
            Get("gachas/update_gacha_infos", Need.Player, r => {
                foreach (var record in Stored(r.Player, "gachas").Select(n => n.AsObject())) ResetFreeCount(record);
                return Array(Stored(r.Player, "gachas"));
            });

            // GachaProxy.LoadGachaStepMasters: the gacha's prize table of every step.
            Get("gachas/{code}", Need.Player, r => {
                var code = r.Arg("code");
                return Array(S.MasterList("gacha_step_masters").Where(step => (int)step["gacha_code"] == code)
                    .Select(step => new JsonObject {
                        ["step_count"] = (int)step["step_count"],
                        ["gacha_item_masters"] = step["gacha_item_masters"].DeepClone(),
                    }));
            });

            // GachaProxy.Gacha {gacha_code}: one draw, free while the day's free draws last.
            Post("gachas", Need.Player, r => Draw(r.Player, Int(r.Body, "gacha_code"), false));

            // GachaProxy.GachaTenShot {gacha_code}: ten draws for the ten-shot price.
            Post("gachas/ten_shot", Need.Player, r => Draw(r.Player, Int(r.Body, "gacha_code"), true));

            // StoryProxy.StoryScenes: a story and its scenes.
            Get("stories/{code}", Need.Player, r => {
                var story = S.Stories["stories"]?[r.Args["code"]] as JsonObject;
                if (story == null) throw new ApiException(STATUS_PLAYER_ERROR, "ストーリーが見つかりません。");
                return new JsonObject { ["story"] = story.DeepClone(), ["reward_power"] = IntOf(story, "reward_power") };
            });
        }

        JsonObject Draw(Player player, int gachaCode, bool tenShot)
        {
            var master = S.MasterRow("gacha_masters", gachaCode);
            var now = DateTimeOffset.Now;
            if (master == null || !GachaOpen(master, now)) throw new ApiException(STATUS_PLAYER_ERROR, "この召喚は終了しました。");
            var record = GachaRecord(player, gachaCode);
            ResetFreeCount(record);
            var maxCount = IntOf(master, "max_count");
            var stepable = IntOf(master, "max_step_count") > 1;
            if ((maxCount != 0 && IntOf(record, "count") >= maxCount) || (stepable && IntOf(record, "step_count") > IntOf(master, "max_step_count")))
            {
                throw new ApiException(STATUS_PLAYER_ERROR, "この召喚はもう引けません。");
            }

            var lastFree = record["last_free_at"] == null ? DateTimeOffset.MinValue : DateTimeOffset.Parse((string)record["last_free_at"]);
            var free = !tenShot && IntOf(record, "free_count") < IntOf(master, "free_count") && now - lastFree >= TimeSpan.FromMinutes(FREE_INTERVAL);
            if (free)
            {
                record["free_count"] = IntOf(record, "free_count") + 1;
                record["last_free_at"] = Now();
            }
            else
            {
                Pay(player, IntOf(master, "currency_item_code"), IntOf(master, tenShot ? "ten_shot_price" : "price"));
            }

            var steps = S.MasterList("gacha_step_masters").Select(n => n.AsObject()).Where(s => (int)s["gacha_code"] == gachaCode).ToList();
            var step = steps.FirstOrDefault(s => (int)s["step_count"] == (stepable ? IntOf(record, "step_count") : 1)) ?? steps.FirstOrDefault();
            if (step == null) throw new ApiException(STATUS_PLAYER_ERROR, "この召喚は準備中です。");
            var items = new JsonArray();
            for (int i = 0; i < (tenShot ? TEN_SHOT : 1); i++)
            {
                items.Add(GivePrize(player, PickPrize(step["gacha_item_masters"].AsArray())));
            }

            record["count"] = IntOf(record, "count") + 1;
            if (stepable) record["step_count"] = IntOf(record, "step_count") + 1;
            return new JsonObject {
                ["items"] = items,
                ["stopper_item"] = null,
                ["money"] = player.GetInt("money"),
                ["power"] = player.GetInt("point"),
                ["gacha"] = record.DeepClone(),
            };
        }

        static bool GachaOpen(JsonObject master, DateTimeOffset now)
        {
            var open = (string)master["opend_at"];
            var closed = (string)master["closed_at"];
            return (string.IsNullOrEmpty(open) || DateTimeOffset.Parse(open) <= now) && (string.IsNullOrEmpty(closed) || now <= DateTimeOffset.Parse(closed));
        }

        JsonObject GachaRecord(Player player, int gachaCode)
        {
            var records = Stored(player, "gachas");
            var record = Find(records, "gacha_code", gachaCode);
            if (record == null)
            {
                record = new JsonObject {
                    ["gacha_code"] = gachaCode, ["count"] = 0, ["step_count"] = 1, ["free_count"] = 0, ["last_free_at"] = null,
                    ["stopper_step_count"] = 1, ["stopper_repeat_count"] = 0,
                };
                records.Add(record);
            }
            return record;
        }

        /// <summary>The free draws are counted anew after the day's reset hour (offset_hours_to_reset_login_bonus).</summary>
        void ResetFreeCount(JsonObject record)
        {
            if (record["last_free_at"] == null) return;
            var now = DateTimeOffset.Now;
            var reset = new DateTimeOffset(now.Date, now.Offset).AddHours(IntOf(S.Masters, "offset_hours_to_reset_login_bonus"));
            if (now < reset) reset = reset.AddDays(-1);
            if (DateTimeOffset.Parse((string)record["last_free_at"]) < reset) record["free_count"] = 0;
        }

        void Pay(Player player, int currencyCode, int price)
        {
            if (Held(player, currencyCode) < price)
            {
                var currency = S.MasterRow("item_masters", currencyCode);
                throw new ApiException(STATUS_PLAYER_ERROR, (currency == null ? "通貨" : (string)currency["name"]) + "が不足しています");
            }
            Spend(player, currencyCode, price);
        }

        JsonObject PickPrize(JsonArray table)
        {
            var prize = PickByWeight(table.Select(n => n.AsObject()));
            if (prize == null) throw new ApiException(STATUS_PLAYER_ERROR, "この召喚は準備中です。");
            return prize;
        }

        /// <summary>Gives the prize and answers it as the client's reward (GachaProxy.BuildGachaResultRewardVO).</summary>
        JsonObject GivePrize(Player player, JsonObject prize)
        {
            var itemCode = IntOf(prize, "item_code");
            var quantity = IntOf(prize, "quantity", 1);
            var master = S.MasterRow("item_masters", itemCode);
            var reward = new JsonObject {
                ["item"] = null, ["quantity"] = quantity, ["unit"] = null, ["key_ring"] = null, ["avatar"] = null, ["second_avatar"] = null,
                ["avatar_code"] = 0, ["got_second_avatar"] = false, ["play_movie"] = true,
            };
            switch (IntOf(master, "kind"))
            {
                case ITEM_KIND_SHIKIHIME:
                    reward["unit"] = NewUnit(player, IntOf(master, "kind_code")).DeepClone();
                    var avatarCode = IntOf(prize, "avatar_code");
                    if (avatarCode != 0)
                    {
                        reward["avatar_code"] = avatarCode;
                        reward["avatar"] = NewAvatar(player, avatarCode)?.DeepClone();
                    }
                    break;
                case ITEM_KIND_KEY_RING:
                    reward["key_ring"] = NewKeyRing(player, IntOf(master, "kind_code")).DeepClone();
                    break;
                default:
                    AddItem(player, itemCode, quantity);
                    var held = player.Item(itemCode);
                    reward["item"] = new JsonObject { ["id"] = held == null ? 0 : (int)held["id"], ["item_code"] = itemCode, ["num"] = quantity };
                    break;
            }
            return reward;
        }

        /// <summary>A new unit of the shikihime at its first rarity, job level 1.</summary>
        JsonObject NewUnit(Player player, int shikihimeCode)
        {
            var shikihime = S.MasterRow("shikihime_masters", shikihimeCode);
            var rarity = IntOf(shikihime, "first_rarity");
            var job = S.MasterList("job_masters").Select(n => n.AsObject()).First(j => IntOf(j, "shikihime_code") == shikihimeCode && IntOf(j, "rarity") == rarity);
            var levels = S.MasterList("job_attribute_masters").Select(n => n.AsObject()).Where(a => IntOf(a, "job_code") == IntOf(job, "code")).ToList();
            var status = levels.FirstOrDefault(a => IntOf(a, "level") == 1);
            var enhancement = S.MasterList("enhancement_masters").Select(n => n.AsObject())
                .FirstOrDefault(e => IntOf(e, "shikihime_code") == shikihimeCode && IntOf(e, "level") == 0);
            var id = S.NewUnitId();
            var unit = new JsonObject {
                ["id"] = id, ["player_id"] = player.Id, ["name"] = (string)shikihime["name"], ["shikihime_code"] = shikihimeCode,
                ["appearance_code"] = IntOf(shikihime, "appearance_code"), ["rarity"] = rarity, ["job_code"] = IntOf(job, "code"), ["job_level"] = 1,
                ["job_kind"] = IntOf(job, "kind"), ["attribute_kind"] = IntOf(job, "attribute_kind"), ["exp"] = 0,
                ["max_level"] = levels.Select(a => IntOf(a, "level")).DefaultIfEmpty(1).Max(),
                ["enhancement_id"] = 0, ["enhancement_code"] = IntOf(enhancement, "code"), ["enhancement_level"] = 0, ["required_soul_num_to_evolve"] = 10,
                ["max_key_ring_count"] = 3, ["drop_bonus_level"] = 0, ["avatar_id"] = 0, ["favorited"] = false,
                ["active_ability_codes"] = job["active_ability_codes"]?.DeepClone() ?? new JsonArray(), ["passive_abilities"] = new JsonArray(), ["battle_index"] = id,
            };
            // its stats are its job's row for level 1, as a level up takes them (ApiUnits.cs)
            foreach (var pair in UNIT_STAT_KEYS)
            {
                foreach (var key in pair.Value) unit[key] = IntOf(status, pair.Key);
            }
            player.Data["units"].AsArray().Add(unit);
            return unit;
        }

        JsonObject NewKeyRing(Player player, int keyRingCode)
        {
            var master = S.MasterRow("key_ring_masters", keyRingCode);
            var keyRing = new JsonObject {
                ["id"] = NextId("key_rings"), ["key_ring_code"] = keyRingCode, ["exp"] = 0, ["level"] = 1, ["unit_id"] = 0, ["position"] = 0,
                ["active_ability_code"] = 0, ["favorited"] = false,
                ["passive_ability_codes"] = new JsonArray(new[] { "first_passive_ability_code", "second_passive_ability_code" }
                    .Select(key => IntOf(master, key)).Where(code => code != 0).Select(code => (JsonNode)code).ToArray()),
            };
            Stored(player, "key_rings").Add(keyRing);
            return keyRing;
        }

        /// <summary>The costume, new to the player; one they have (by appearance) gives its points as the costume soul item instead.</summary>
        JsonObject NewAvatar(Player player, int avatarCode)
        {
            var master = S.MasterRow("avatar_masters", avatarCode);
            if (Stored(player, "avatars").Any(a => IntOf(a.AsObject(), "appearance_code") == IntOf(master, "appearance_code")))
            {
                var soul = S.MasterList("item_masters").First(i => IntOf(i.AsObject(), "kind") == ITEM_KIND_AVATAR_SOUL);
                AddItem(player, (int)soul["code"], IntOf(master, "point"));
                return null;
            }
            var avatar = new JsonObject {
                ["id"] = NextId("avatars"), ["avatar_code"] = avatarCode, ["appearance_code"] = IntOf(master, "appearance_code"),
                ["level"] = IntOf(master, "level", 1), ["bonus_period"] = null,
            };
            Stored(player, "avatars").Add(avatar);
            return avatar;
        }
    }
}
