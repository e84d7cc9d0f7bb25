// Stand-in of the game's API server, the unit menu: level up with money, enhancement (by material or
// by a skip item), evolution with souls, the choice of active skills, and costumes (avatars) with
// their drop bonus (UnitProxy, EnhancementProxy, EvoloveProxy, AvatarProxy). Favorites are in
// ApiHome.cs.
// A unit's exp is what it has towards its next level; its stats are its job's row for its level
// (job_attribute_masters) plus what enhancement and a worn avatar add.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        /// <summary>An item that takes a unit's enhancement straight to the level of its kind_code.</summary>
        const int ITEM_KIND_ENHANCEMENT_SKIP = 140;
        /// <summary>An item that gives an avatar its drop bonus (AddAvatarBonusWindow).</summary>
        const int ITEM_KIND_AVATAR_BONUS = 170;

        /// <summary>Stat keys of the masters and where a unit keeps them.</summary>
        static readonly Dictionary<string, string[]> UNIT_STAT_KEYS = new Dictionary<string, string[]> {
            ["power"] = new[] { "power" },
            ["hp"] = new[] { "max_hp", "real_hp" },
            ["mp"] = new[] { "max_mp", "real_mp" },
            ["physical_offence"] = new[] { "total_physical_offence" },
            ["physical_defence"] = new[] { "total_physical_defence" },
            ["magical_offence"] = new[] { "total_magical_offence" },
            ["magical_defence"] = new[] { "total_magical_defence" },
            ["mind"] = new[] { "total_mind" },
            ["agility"] = new[] { "total_agility" },
            ["double_ratio"] = new[] { "total_double_ratio" },
        };

        void AddUnitRoutes()
        {
            // UnitProxy.LevelUpWithMoney {money}: the money goes into the unit's exp, up to the
            // player's rank and the unit's max level.
            Post("units/{id}/level_up_with_money", Need.Player, r => {
                var unit = OwnUnit(r.Player, r.Arg("id"));
                var money = Int(r.Body, "money");
                if (money <= 0 || money > r.Player.GetInt("money")) throw new ApiException(STATUS_PLAYER_ERROR, "お金が足りません。");
                var cap = Math.Min(r.Player.GetInt("rank"), (int)unit["max_level"]);
                var level = (int)unit["job_level"];
                if (level >= cap) throw new ApiException(STATUS_PLAYER_ERROR, "式姫のLvが上限に達しています。");

                var job = S.MasterRow("job_masters", (int)unit["job_code"]);
                var exp = (int)unit["exp"] + money;
                var before = JobAttributeRow(job, level);
                int next;
                while (level < cap && (next = NextExp(job, level)) > 0 && exp >= next)
                {
                    exp -= next;
                    level++;
                }
                r.Player.SetInt("money", r.Player.GetInt("money") - money);
                unit["exp"] = exp;
                unit["job_level"] = level;
                AddUnitStats(unit, before, JobAttributeRow(job, level), 1);
                return new JsonObject { ["unit"] = unit.DeepClone(), ["money"] = r.Player.GetInt("money") };
            });

            // EnhancementProxy.Update {id, enhancement_code}: every level up to the code's takes its
            // required items.
            Post("enhancements/{enhancement_id}", Need.Player, r => {
                var unit = EnhancedUnit(r);
                var target = S.MasterRow("enhancement_masters", Int(r.Body, "enhancement_code"));
                var levels = EnhancementLevels(unit, target);
                var required = levels.SelectMany(row => row["required_item_masters"].AsArray())
                    .GroupBy(req => (int)req["item_code"], req => (int)req["quantity"])
                    .ToDictionary(g => g.Key, g => g.Sum());
                foreach (var pair in required)
                {
                    var item = r.Player.Item(pair.Key);
                    if (item == null || (int)item["num"] < pair.Value) throw new ApiException(STATUS_PLAYER_ERROR, "素材が足りません。");
                }
                foreach (var pair in required)
                {
                    var item = r.Player.Item(pair.Key);
                    item["num"] = (int)item["num"] - pair.Value;
                }
                Enhance(unit, target);
                return unit.DeepClone();
            });

            // EnhancementProxy.UpdateByItem {id, item_code}: one skip item takes the enhancement to
            // the level of its kind_code.
            Post("enhancements/{enhancement_id}/update_by_item", Need.Player, r => {
                var unit = EnhancedUnit(r);
                var itemCode = Int(r.Body, "item_code");
                var master = S.MasterRow("item_masters", itemCode);
                var item = r.Player.Item(itemCode);
                if (master == null || (int)master["kind"] != ITEM_KIND_ENHANCEMENT_SKIP || item == null || (int)item["num"] <= 0)
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "アイテムを所持していません。");
                }
                var target = S.MasterList("enhancement_masters").Select(n => n.AsObject())
                    .FirstOrDefault(row => (int)row["shikihime_code"] == (int)unit["shikihime_code"] && (int)row["level"] == (int)master["kind_code"]);
                EnhancementLevels(unit, target);
                item["num"] = (int)item["num"] - 1;
                Enhance(unit, target);
                return unit.DeepClone();
            });

            // EvoloveProxy.Evolve {id}: the unit's souls (its shikihime's) buy one more star.
            Post("evolves", Need.Player, r => {
                const int ITEM_KIND_SHIKIHIME_SOUL = 11;
                var unit = OwnUnit(r.Player, Int(r.Body, "id"));
                var rarity = (int)unit["rarity"];
                var required = (int)unit["required_soul_num_to_evolve"];
                if (rarity >= 5 || required == 0) throw new ApiException(STATUS_PLAYER_ERROR, "これ以上進化できません。");
                var soul = r.Player.Items.FirstOrDefault(item => {
                    var master = S.MasterRow("item_masters", (int)item["item_code"]);
                    return master != null && (int)master["kind"] == ITEM_KIND_SHIKIHIME_SOUL && (int)master["kind_code"] == (int)unit["shikihime_code"];
                });
                if (soul == null || (int)soul["num"] < required) throw new ApiException(STATUS_PLAYER_ERROR, "型紙が足りません。");
                soul["num"] = (int)soul["num"] - required;
                unit["rarity"] = rarity + 1;
                return unit.DeepClone();
            });

            // AvatarProxy.SetAbilities {unit_id, active_ability_codes}: as many skills as the game
            // sets, each from the unit's job, its shikihime's avatars or its key rings.
            Post("avatars/active_abilities", Need.Player, r => {
                var unit = OwnUnit(r.Player, Int(r.Body, "unit_id"));
                var codes = (r.Body["active_ability_codes"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                var selectable = SelectableAbilities(r.Player, unit);
                if (codes.Count != (int)S.Masters["max_active_ability_count"] || codes.Distinct().Count() != codes.Count || codes.Any(c => !selectable.Contains(c)))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "セットできないスキルです。");
                }
                unit["active_ability_codes"] = new JsonArray(codes.Select(c => (JsonNode)c).ToArray());
                return unit.DeepClone();
            });

            // AvatarProxy.SetAvatar {unit_id}: the unit wears one of its shikihime's avatars.
            Post("avatars/{id}/equip", Need.Player, r => {
                var unit = OwnUnit(r.Player, Int(r.Body, "unit_id"));
                var avatar = OwnAvatar(r.Player, r.Arg("id"));
                var master = S.MasterRow("avatar_masters", (int)avatar["avatar_code"]);
                if ((int)master["shikihime_code"] != (int)unit["shikihime_code"]) throw new ApiException(STATUS_PLAYER_ERROR, "装備できない衣装です。");
                TakeOffAvatar(r.Player, unit);
                unit["avatar_id"] = (int)avatar["id"];
                unit["appearance_code"] = (int)master["appearance_code"];
                AddUnitStats(unit, null, avatar, 1);
                unit["drop_bonus_level"] = AvatarBonusLevel(avatar);
                return unit.DeepClone();
            });

            // AvatarProxy.ResetAvatar {unit_id}: back to the shikihime's own look.
            Post("avatars/unequip", Need.Player, r => {
                var unit = OwnUnit(r.Player, Int(r.Body, "unit_id"));
                TakeOffAvatar(r.Player, unit);
                return unit.DeepClone();
            });

            // AvatarProxy.AddDropBonus: one bonus item gives (or lengthens) the avatar's drop bonus
            // by the game's period (seconds).
            Post("avatars/{id}/add_bonus", Need.Player, r => {
                var avatar = OwnAvatar(r.Player, r.Arg("id"));
                var item = r.Player.Items.FirstOrDefault(i => {
                    var master = S.MasterRow("item_masters", (int)i["item_code"]);
                    return master != null && (int)master["kind"] == ITEM_KIND_AVATAR_BONUS && (int)i["num"] > 0;
                });
                if (item == null) throw new ApiException(STATUS_PLAYER_ERROR, "アイテムを所持していません。");
                item["num"] = (int)item["num"] - 1;
                var from = DateTimeOffset.Now;
                var period = avatar["bonus_period"] == null ? from : DateTimeOffset.Parse((string)avatar["bonus_period"]);
                if (period < from) period = from;
                avatar["bonus_period"] = period.AddSeconds((int)S.Masters["expire_days_for_avatar_bonus_period"]).ToString("yyyy-MM-dd'T'HH:mm:sszzz");
                var unit = r.Player.Units.FirstOrDefault(u => u["avatar_id"] != null && (int)u["avatar_id"] == (int)avatar["id"]);
                if (unit != null) unit["drop_bonus_level"] = AvatarBonusLevel(avatar);
                return new JsonObject { ["avatar"] = avatar.DeepClone(), ["unit"] = unit == null ? null : unit.DeepClone() };
            });
        }

        static JsonObject OwnUnit(Player player, int id)
        {
            var unit = player.Unit(id);
            if (unit == null) throw new ApiException(STATUS_PLAYER_ERROR, "所持していないユニットです。");
            return unit;
        }

        static IEnumerable<JsonObject> Avatars(Player player)
        {
            var avatars = player.Data["avatars"] as JsonArray;
            return avatars == null ? Enumerable.Empty<JsonObject>() : avatars.Select(n => n.AsObject());
        }

        static JsonObject OwnAvatar(Player player, int id)
        {
            var avatar = Avatars(player).FirstOrDefault(a => (int)a["id"] == id);
            if (avatar == null) throw new ApiException(STATUS_PLAYER_ERROR, "所持していない衣装です。");
            return avatar;
        }

        /// <summary>The avatar's drop bonus level while its bonus lasts (AvatarVO.bonus_level), else 0.</summary>
        int AvatarBonusLevel(JsonObject avatar)
        {
            if (avatar["bonus_period"] == null || DateTimeOffset.Parse((string)avatar["bonus_period"]) < DateTimeOffset.Now) return 0;
            var master = S.MasterRow("avatar_masters", (int)avatar["avatar_code"]);
            return (int)Math.Ceiling((int)master["level"] * (int)master["bonus_ratio"] / 100.0);
        }

        void TakeOffAvatar(Player player, JsonObject unit)
        {
            var avatarId = unit["avatar_id"] == null ? 0 : (int)unit["avatar_id"];
            if (avatarId == 0) return;
            var avatar = Avatars(player).FirstOrDefault(a => (int)a["id"] == avatarId);
            if (avatar != null) AddUnitStats(unit, null, avatar, -1);
            unit["avatar_id"] = 0;
            unit["appearance_code"] = (int)S.MasterRow("shikihime_masters", (int)unit["shikihime_code"])["appearance_code"];
            unit["drop_bonus_level"] = 0;
        }

        /// <summary>Adds sign × (after − before) of every stat (before null: nothing) to the unit.</summary>
        static void AddUnitStats(JsonObject unit, JsonObject before, JsonObject after, int sign)
        {
            if (after == null) return;
            foreach (var pair in UNIT_STAT_KEYS)
            {
                if (after[pair.Key] == null) continue;
                var diff = sign * ((int)after[pair.Key] - (before == null || before[pair.Key] == null ? 0 : (int)before[pair.Key]));
                foreach (var key in pair.Value)
                {
                    unit[key] = (unit[key] == null ? 0 : (int)unit[key]) + diff;
                }
            }
        }

        JsonObject JobAttributeRow(JsonObject job, int level)
        {
            return S.MasterRow("job_attribute_masters", (int)job["job_attribute_code"] + level);
        }

        /// <summary>The exp from level to the next (0: no next level).</summary>
        int NextExp(JsonObject job, int level)
        {
            var row = S.MasterList("job_level_masters").Select(n => n.AsObject())
                .FirstOrDefault(l => (int)l["exp_group"] == (int)job["exp_group"] && (int)l["level"] == level);
            return row == null ? 0 : (int)row["next_exp"];
        }

        JsonObject EnhancedUnit(Request r)
        {
            var id = r.Arg("enhancement_id");
            var unit = r.Player.Units.FirstOrDefault(u => u["enhancement_id"] != null && (int)u["enhancement_id"] == id);
            if (unit == null) throw new ApiException(STATUS_PLAYER_ERROR, "所持していないユニットです。");
            return unit;
        }

        /// <summary>The enhancement rows the unit passes to reach target: its shikihime's, above its level.</summary>
        List<JsonObject> EnhancementLevels(JsonObject unit, JsonObject target)
        {
            var current = (int)unit["enhancement_level"];
            if (target == null || (int)target["shikihime_code"] != (int)unit["shikihime_code"] || (int)target["level"] <= current)
            {
                throw new ApiException(STATUS_PLAYER_ERROR, "強化できません。");
            }
            return S.MasterList("enhancement_masters").Select(n => n.AsObject())
                .Where(row => (int)row["shikihime_code"] == (int)unit["shikihime_code"] && (int)row["level"] > current && (int)row["level"] <= (int)target["level"])
                .ToList();
        }

        void Enhance(JsonObject unit, JsonObject target)
        {
            AddUnitStats(unit, S.MasterRow("enhancement_masters", (int)unit["enhancement_code"]), target, 1);
            unit["enhancement_code"] = (int)target["code"];
            unit["enhancement_level"] = (int)target["level"];
            var grade = S.MasterRow("enhancement_grade_masters", (int)target["level"], "level");
            if (grade != null) unit["max_key_ring_count"] = (int)grade["max_key_ring_count"];
        }

        /// <summary>The skills a unit may set: its job's, its shikihime's avatars', its key rings'.</summary>
        HashSet<int> SelectableAbilities(Player player, JsonObject unit)
        {
            var job = S.MasterRow("job_masters", (int)unit["job_code"]);
            var codes = new HashSet<int>(job["active_ability_codes"].AsArray().Select(n => (int)n));
            foreach (var avatar in Avatars(player))
            {
                var master = S.MasterRow("avatar_masters", (int)avatar["avatar_code"]);
                if ((int)master["shikihime_code"] == (int)unit["shikihime_code"]) codes.Add((int)master["active_ability_code"]);
            }
            var keyRings = player.Data["key_rings"] as JsonArray;
            if (keyRings != null)
            {
                foreach (var keyRing in keyRings.Select(n => n.AsObject()))
                {
                    if (keyRing["unit_id"] != null && (int)keyRing["unit_id"] == (int)unit["id"] && keyRing["active_ability_code"] != null)
                    {
                        codes.Add((int)keyRing["active_ability_code"]);
                    }
                }
            }
            return codes;
        }
    }
}
