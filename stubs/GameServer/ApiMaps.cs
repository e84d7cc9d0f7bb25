// Stand-in of the game's API server, the maps and what is played on them: the end of a battle
// (BattleProxy.Finish, Surrender), quests, titles, skip tickets, AP, towers, rankings, events, sub
// stories and speed runs (BattleProxy, QuestProxy, TitleProxy, PaymentShopProxy, PartyProxy,
// TowerProxy, RankingProxy, EventProxy, SubStoryProxy, SpeedRunProxy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        BattleSim _battleSim;

        /// <summary>A battle within this many msec of the battle clock fulfils an area's third mission.</summary>
        const int MISSION_TIME_MSEC = 60000;

        void AddMapRoutes()
        {
            _battleSim = new BattleSim(_server);
            _server.Realtime.Published += _battleSim.Published;

            // BattleProxy.Finish: the outcome of the player's battle, its cost and reward, and the
            // area's progress.
            Post("battles/finish", Need.Player, r => FinishBattle(r.Player, false));

            // BattleProxy.Surrender: the battle is lost and paid for.
            Post("battles/surrender", Need.Player, r => FinishBattle(r.Player, true));

            // BattleProxy.UseSpeedTicket {party_indexes, area_code, num}: num runs of an area
            // whose missions are all done, each paid with a ticket and the area's AP, without a
            // battle; their rewards come at once.
            Post("battles/use_speed_ticket", Need.Player, r => {
                var area = S.MasterRow("area_masters", Int(r.Body, "area_code"));
                var num = Int(r.Body, "num");
                if (area == null || num < 1) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var progress = AreaProgress(r.Player, (int)area["code"]);
                if (progress == null || new[] { "first", "second", "last" }.Any(k => progress[k + "_mission_finished_at"] == null))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "ミッションをすべて達成したエリアでのみ使えます。");
                }
                var ticket = r.Player.Items.FirstOrDefault(i => ItemKind((int)i["item_code"]) == ITEM_KIND_SPEED_TICKET && (int)i["num"] >= num);
                if (ticket == null) throw new ApiException(STATUS_PLAYER_ERROR, "時の巻物が足りません。");
                var ap = IntOf(area, "required_ap") * num;
                if (r.Player.GetInt("ap") < ap) throw new ApiException(STATUS_PLAYER_ERROR, "行動力が足りません。");
                var charRegion = CharRegion(r.Player, IntOf(area, "region_code"));
                if (charRegion != null && IntOf(charRegion, "enterable_count") < num) throw new ApiException(STATUS_PLAYER_ERROR, "挑戦回数が残っていません。");

                ticket["num"] = (int)ticket["num"] - num;
                r.Player.SetInt("ap", r.Player.GetInt("ap") - ap);
                if (charRegion != null) charRegion["enterable_count"] = IntOf(charRegion, "enterable_count") - num;
                var reward = new JsonObject { ["money"] = 0, ["exp"] = 0, ["items"] = new JsonArray() };
                for (int i = 0; i < num; i++)
                {
                    var run = AreaReward(EnemyGroupsOf(area));
                    reward["money"] = IntOf(reward, "money") + IntOf(run, "money");
                    reward["exp"] = IntOf(reward, "exp") + IntOf(run, "exp");
                    foreach (var item in run["items"].AsArray()) reward["items"].AsArray().Add(item.DeepClone());
                    CountProgress(r.Player, area);
                }
                var unitIds = (r.Body["party_indexes"] as JsonArray ?? new JsonArray()).Select(n => (int)n)
                    .SelectMany(index => r.Player.Parties.Where(p => (int)p["kind"] == 0 && (int)p["index"] == index))
                    .SelectMany(p => p["party_units"].AsArray().Select(slot => (int)slot["unit_id"]));
                GiveReward(r.Player, reward, unitIds);
                return new JsonObject { ["ap"] = ap, ["battle_reward"] = reward };
            });

            // PaymentShopProxy.BuyAP: paid_ap_power of the player's power for paid_ap AP.
            Post("payment_shops/buy_ap", Need.Player, r => {
                var price = IntOf(S.Masters, "paid_ap_power");
                if (r.Player.GetInt("point") < price) throw new ApiException(STATUS_PLAYER_ERROR, "神霊石が足りません。");
                SpendPoint(r.Player, price);
                r.Player.SetInt("ap", r.Player.GetInt("ap") + IntOf(S.Masters, "paid_ap"));
                return new JsonObject { ["point"] = r.Player.GetInt("point"), ["ap"] = r.Player.GetInt("ap") };
            });

            // PartyProxy.Recommend {kind, kind_code}: the player's strongest units, three to a
            // party, as parties of that kind from index 0, as many as the area (the speed run, the
            // hunt) of kind_code takes; in the tower (kind_code its current area) the units fallen
            // there stay out.
            Post("parties/recommend", Need.Player, r => {
                var kind = Int(r.Body, "kind");
                var code = Int(r.Body, "kind_code");
                var master = S.MasterRow(kind == PARTY_KIND_SPEED_RUN ? "speed_run_masters" : kind == PARTY_KIND_HUNTING ? "hunting_masters" : "area_masters", code);
                var tower = kind == PARTY_KIND_TOWER ? Find(Stored(r.Player, "towers"), "current_area_code", code) : null;
                var units = r.Player.Units.Where(u => tower == null || IntOf(Find(tower["units"].AsArray(), "unit_id", (int)u["id"]), "hp", 1) > 0)
                    .OrderByDescending(u => IntOf(u, "power")).ToList();
                var parties = new JsonArray();
                for (int index = 0; index * 3 < units.Count && index < IntOf(master, "party_num", 1); index++)
                {
                    var slots = new JsonArray();
                    for (int slot = 0; slot < 3; slot++)
                    {
                        var unit = units.Skip(index * 3 + slot).FirstOrDefault();
                        slots.Add(new JsonObject { ["unit_id"] = unit == null ? 0 : (int)unit["id"], ["unit_index"] = slot });
                    }
                    var party = new JsonObject { ["index"] = index, ["kind"] = kind, ["party_units"] = slots };
                    var stored = r.Player.Parties.FirstOrDefault(p => (int)p["kind"] == kind && (int)p["index"] == index);
                    if (stored == null) r.Player.Data["parties"].AsArray().Add(party.DeepClone());
                    else stored["party_units"] = slots.DeepClone();
                    parties.Add(party);
                }
                // A unit recommended here leaves the other parties of the kind.
                var recommended = units.Take(parties.Count * 3).Select(u => (int)u["id"]).ToList();
                foreach (var other in r.Player.Parties.Where(p => (int)p["kind"] == kind && (int)p["index"] >= parties.Count))
                {
                    foreach (JsonObject slot in other["party_units"].AsArray().Where(s => recommended.Contains((int)s["unit_id"]))) slot["unit_id"] = 0;
                }
                return parties;
            });

            // QuestProxy: the player's quests not yet claimed; a claim pays the quest's reward and
            // rank exp.
            Get("quests", Need.Player, r => Array(OpenQuests(r.Player)));
            Get("quests/current", Need.Player, r => new JsonObject { ["quests"] = Array(OpenQuests(r.Player)) });
            Post("quests/{id}/complete", Need.Player, r => {
                var id = r.Arg("id");
                var quest = OpenQuests(r.Player).FirstOrDefault(q => (int)q["id"] == id);
                if (quest == null || IntOf(quest, "status") != QUEST_STATUS_ACHIEVED) throw new ApiException(STATUS_PLAYER_ERROR, "達成していないクエストです。");
                ClaimQuest(r.Player, quest);
                return QuestClaimBody(r.Player);
            });
            Post("quests/complete_all", Need.Player, r => {
                var category = Int(r.Body, "category");
                var codes = new JsonArray();
                foreach (var quest in OpenQuests(r.Player).Where(q => IntOf(q, "status") == QUEST_STATUS_ACHIEVED).ToList())
                {
                    var master = S.MasterRow("quest_masters", (int)quest["quest_code"]);
                    if (master == null || IntOf(master, "category") != category) continue;
                    ClaimQuest(r.Player, quest);
                    codes.Add((int)quest["quest_code"]);
                }
                var body = QuestClaimBody(r.Player);
                body["quest_codes"] = codes;
                return body;
            });

            // TitleProxy: the player's titles with their conditions; a title is set only once held
            // (title_code -1 clears it).
            Get("titles", Need.Player, r => Array(Stored(r.Player, "titles").Select(n => n.AsObject())));
            Post("titles/set", Need.Player, r => {
                var code = Int(r.Body, "title_code");
                if (code != -1 && !Stored(r.Player, "titles").Select(n => n.AsObject()).Any(t => (int)t["title_code"] == code && IntOf(t, "status") != 0))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "獲得していない称号です。");
                }
                r.Player.SetInt("setting_title_code", code == -1 ? 0 : code);
                return new JsonObject { ["setting_title_code"] = r.Player.GetInt("setting_title_code") };
            });

            // BlockProxy.Block {id, reason}: the player is blocked (players.json blocked_players).
            Post("blocks", Need.Player, r => {
                var other = Int(r.Body, "id");
                if (other == r.Player.Id || !S.Players.ContainsKey(other)) throw new ApiException(STATUS_PLAYER_ERROR, "プレイヤーが見つかりません。");
                var blocks = Stored(r.Player, "blocked_players");
                if (!blocks.Any(b => (int)b["recipient_id"] == other))
                {
                    blocks.Add(new JsonObject { ["sender_id"] = r.Player.Id, ["recipient_id"] = other, ["reason"] = Int(r.Body, "reason") });
                }
                return new JsonObject();
            });

            AddTowerRoutes();
            AddEventRoutes();
        }

        /// <summary>
        /// Ends the player's battle: the area's AP and item are paid whatever the outcome; a win
        /// brings the reward (money, items, the units' exp), the missions it fulfils, and opens the
        /// next area of a main region.
        /// </summary>
        JsonObject FinishBattle(Player player, bool surrender)
        {
            var started = player.Data["battle"] as JsonObject;
            if (started == null || (int)started["mode"] == BattleSim.BATTLE_MODE_FINISHED) throw new ApiException(STATUS_PLAYER_ERROR, "バトルは終了しています。");
            var battleId = (int)started["id"];
            var battle = _battleSim.Find(battleId);
            _battleSim.Close(battleId);
            started["mode"] = BattleSim.BATTLE_MODE_FINISHED;

            var won = !surrender && battle != null && battle.Over && battle.Won;
            var body = new JsonObject {
                ["won"] = won,
                ["ap"] = 0,
                ["required_item_code"] = 0,
                ["required_item_num"] = 0,
                ["defeat_count"] = battle == null ? 0 : battle.DefeatCount,
                ["total_time"] = battle == null ? 0 : battle.ElapsedMsec,
                ["reward"] = null,
                ["achievement"] = battle == null ? null : BattleSim.Achievement(battle),
                ["area"] = null,
            };

            var area = started["area_code"] == null ? null : S.MasterRow("area_masters", (int)started["area_code"]);
            if (area != null)
            {
                // A character region's tries of the day go down with each battle.
                var charRegion = CharRegion(player, IntOf(area, "region_code"));
                if (charRegion != null) charRegion["enterable_count"] = Math.Max(0, IntOf(charRegion, "enterable_count") - 1);
                var ap = Math.Min(player.GetInt("ap"), IntOf(area, "required_ap"));
                player.SetInt("ap", player.GetInt("ap") - ap);
                body["ap"] = ap;
                var itemCode = IntOf(area, "required_item_code");
                var item = itemCode == 0 ? null : player.Item(itemCode);
                if (item != null)
                {
                    var num = Math.Min((int)item["num"], IntOf(area, "required_item_num"));
                    item["num"] = (int)item["num"] - num;
                    body["required_item_code"] = itemCode;
                    body["required_item_num"] = num;
                }
            }

            if (won)
            {
                var reward = started["reward"] as JsonObject ?? new JsonObject { ["money"] = 0, ["exp"] = 0, ["items"] = new JsonArray() };
                GiveReward(player, reward, battle == null ? null : battle.UnitIds);
                body["reward"] = reward.DeepClone();
            }

            if (area != null)
            {
                var code = (int)area["code"];
                var progress = player.Data["areas"].AsArray().Select(n => n.AsObject()).FirstOrDefault(a => (int)a["area_code"] == code);
                if (won)
                {
                    if (progress == null)
                    {
                        progress = new JsonObject {
                            ["area_code"] = code, ["wall_hp"] = 0, ["reward_received_at"] = null,
                            ["first_mission_finished_at"] = null, ["second_mission_finished_at"] = null, ["last_mission_finished_at"] = null,
                        };
                        player.Data["areas"].AsArray().Add(progress);
                    }
                    FulfilMissions(area, progress, battle);
                    OpenNextArea(player, area);
                    CountProgress(player, area);
                }
                TowerAfterBattle(player, area, battle, won, body);
                body["area"] = progress == null ? new JsonObject { ["area_code"] = code } : progress.DeepClone();
            }
            if (started["hunting_code"] != null) HuntAfterBattle(player, started, battle);
            var speedRun = started["speed_run_code"] == null ? null : Stored(player, "speed_runs").Select(n => n.AsObject()).FirstOrDefault(sr => (int)sr["code"] == (int)started["speed_run_code"]);
            if (speedRun != null && won && (IntOf(speedRun, "best_time") == 0 || battle.ElapsedMsec < IntOf(speedRun, "best_time")))
            {
                speedRun["best_time"] = battle.ElapsedMsec;
            }
            if (speedRun != null && won) CountProgress(player, null, (int)speedRun["code"]);
            body["current_area_code"] = player.GetInt("current_area_code");
            return body;
        }

        /// <summary>Money and items to the player, exp to the units that fought.</summary>
        void GiveReward(Player player, JsonObject reward, IEnumerable<int> unitIds)
        {
            player.SetInt("money", player.GetInt("money") + IntOf(reward, "money"));
            foreach (JsonObject item in reward["items"] as JsonArray ?? new JsonArray())
            {
                AddItem(player, (int)item["code"], IntOf(item, "num", 1));
            }
            if (unitIds == null) return;
            foreach (var unitId in unitIds)
            {
                var unit = player.Unit(unitId);
                if (unit != null) unit["exp"] = IntOf(unit, "exp") + IntOf(reward, "exp");
            }
        }

        /// <summary>
        /// The area's missions (mission_masters): the first is a win, the second a win where no
        /// unit fell, the last a win within MISSION_TIME_MSEC; a strict mission needs all three in
        /// one battle.
        /// </summary>
        void FulfilMissions(JsonObject area, JsonObject progress, BattleSim.Battle battle)
        {
            var mission = S.MasterRow("mission_masters", IntOf(area, "mission_code"));
            if (mission == null || battle == null) return;
            var met = new[] { true, battle.NoneFell, battle.ElapsedMsec <= MISSION_TIME_MSEC };
            if (mission["strictly"] != null && (bool)mission["strictly"] && !met.All(m => m)) return;
            var keys = new[] { "first_mission_finished_at", "second_mission_finished_at", "last_mission_finished_at" };
            for (int i = 0; i < keys.Length; i++)
            {
                if (met[i] && progress[keys[i]] == null) progress[keys[i]] = Now();
            }
        }

        /// <summary>
        /// A win at the player's furthest area opens the next one: of the main story (over its
        /// regions), or of the same character region, tower, event or sub story.
        /// </summary>
        void OpenNextArea(Player player, JsonObject area)
        {
            var region = S.MasterRow("region_masters", IntOf(area, "region_code"));
            if (region == null) return;
            var kind = IntOf(region, "kind");
            JsonObject progress = null;
            switch (kind)
            {
                case REGION_KIND_CHAR: progress = CharRegion(player, (int)region["code"]); break;
                case REGION_KIND_TOWER: progress = Tower(player, IntOf(region, "tower_code")); break;
                case REGION_KIND_EVENT: progress = EventProgress(player, IntOf(region, "event_code")); break;
                case REGION_KIND_SUB_STORY: progress = SubStoryProgress(player, IntOf(region, "sub_story_code")); break;
            }
            var current = kind == REGION_KIND_MAIN ? player.GetInt("current_area_code") : IntOf(progress, "current_area_code");
            if ((int)area["code"] != current) return;
            var next = S.MasterList("area_masters").Select(n => n.AsObject())
                .Where(a => (int)a["code"] > (int)area["code"] && SameStory(region, S.MasterRow("region_masters", IntOf(a, "region_code"))))
                .OrderBy(a => (int)a["code"]).FirstOrDefault();
            if (next == null) return;
            if (kind == REGION_KIND_MAIN) player.SetInt("current_area_code", (int)next["code"]);
            else progress["current_area_code"] = (int)next["code"];
        }

        const int REGION_KIND_MAIN = 1;
        const int REGION_KIND_CHAR = 2;
        const int REGION_KIND_TOWER = 3;
        const int REGION_KIND_EVENT = 4;
        const int REGION_KIND_SUB_STORY = 5;

        /// <summary>The main story runs over all main regions; the others stay in their region, tower, event or sub story.</summary>
        static bool SameStory(JsonObject region, JsonObject other)
        {
            if (other == null || IntOf(other, "kind") != IntOf(region, "kind")) return false;
            switch (IntOf(region, "kind"))
            {
                case REGION_KIND_MAIN: return true;
                case REGION_KIND_TOWER: return IntOf(other, "tower_code") == IntOf(region, "tower_code");
                case REGION_KIND_EVENT: return IntOf(other, "event_code") == IntOf(region, "event_code");
                case REGION_KIND_SUB_STORY: return IntOf(other, "sub_story_code") == IntOf(region, "sub_story_code");
            }
            return (int)other["code"] == (int)region["code"];
        }

        // ---- the player's stored progress (sections of players.json)

        /// <summary>A list section of the player's data, made empty when missing.</summary>
        static JsonArray Stored(Player player, string key)
        {
            if (player.Data[key] == null) player.Data[key] = new JsonArray();
            return player.Data[key].AsArray();
        }

        static JsonObject Find(JsonArray list, string key, int value)
        {
            return list.Select(n => n.AsObject()).FirstOrDefault(o => IntOf(o, key) == value);
        }

        static JsonObject AreaProgress(Player player, int areaCode) { return Find(Stored(player, "areas"), "area_code", areaCode); }
        static JsonObject CharRegion(Player player, int regionCode) { return Find(Stored(player, "regions"), "region_code", regionCode); }

        /// <summary>The first area of a story (its lowest code), where a new progress starts.</summary>
        int FirstArea(Func<JsonObject, bool> inStory)
        {
            return S.MasterList("region_masters").Select(n => n.AsObject()).Where(inStory)
                .SelectMany(rg => S.MasterList("area_masters").Select(n => n.AsObject()).Where(a => IntOf(a, "region_code") == (int)rg["code"]))
                .Select(a => (int)a["code"]).DefaultIfEmpty(0).Min();
        }

        JsonObject Tower(Player player, int code)
        {
            var tower = Find(Stored(player, "towers"), "tower_code", code);
            if (tower == null && S.MasterRow("tower_masters", code) != null)
            {
                tower = new JsonObject {
                    ["tower_code"] = code,
                    ["current_area_code"] = FirstArea(rg => IntOf(rg, "kind") == REGION_KIND_TOWER && IntOf(rg, "tower_code") == code),
                    ["can_event_reset"] = false, ["units"] = new JsonArray(), ["chests"] = new JsonArray(), ["last_revived_at"] = null,
                };
                Stored(player, "towers").Add(tower);
            }
            return tower;
        }

        JsonObject EventProgress(Player player, int code)
        {
            var progress = Find(Stored(player, "events"), "event_code", code);
            if (progress == null && S.MasterRow("event_masters", code) != null)
            {
                progress = new JsonObject { ["event_code"] = code, ["current_area_code"] = FirstArea(rg => IntOf(rg, "kind") == REGION_KIND_EVENT && IntOf(rg, "event_code") == code) };
                Stored(player, "events").Add(progress);
            }
            return progress;
        }

        JsonObject SubStoryProgress(Player player, int code)
        {
            var progress = Find(Stored(player, "sub_stories"), "sub_story_code", code);
            if (progress == null && S.MasterList("sub_story_masters").Any(n => IntOf(n.AsObject(), "code") == code))
            {
                progress = new JsonObject { ["sub_story_code"] = code, ["current_area_code"] = FirstArea(rg => IntOf(rg, "kind") == REGION_KIND_SUB_STORY && IntOf(rg, "sub_story_code") == code) };
                Stored(player, "sub_stories").Add(progress);
            }
            return progress;
        }

        // ---- rewards, quests and titles

        const int ITEM_KIND_SPEED_TICKET = 2;

        int ItemKind(int itemCode)
        {
            var master = S.MasterRow("item_masters", itemCode);
            return master == null ? 0 : IntOf(master, "kind");
        }

        /// <summary>Power is spent from the free part first, then the paid part.</summary>
        static void SpendPoint(Player player, int price)
        {
            var free = Math.Min(price, player.GetInt("free_point"));
            player.SetInt("free_point", player.GetInt("free_point") - free);
            player.SetInt("paid_point", Math.Max(0, player.GetInt("paid_point") - (price - free)));
            player.SetInt("point", player.GetInt("point") - price);
        }

        /// <summary>The enemy groups an area's run meets: one picked by weight from each of its pick kinds.</summary>
        List<int> EnemyGroupsOf(JsonObject area)
        {
            var groups = new List<int>();
            foreach (var pickKind in (area["enemy_group_pick_kinds"] as JsonArray ?? new JsonArray()).Select(n => (int)n))
            {
                var picks = S.MasterList("enemy_group_pick_masters").Select(n => n.AsObject()).Where(p => IntOf(p, "pick_kind") == pickKind).ToList();
                if (picks.Count == 0) continue;
                var roll = _random.Next(Math.Max(1, picks.Sum(p => IntOf(p, "weight"))));
                var picked = picks.Last();
                foreach (var pick in picks)
                {
                    roll -= IntOf(pick, "weight");
                    if (roll < 0) { picked = pick; break; }
                }
                groups.Add((int)picked["enemy_group_code"]);
            }
            return groups;
        }

        /// <summary>The money and exp of the groups and the drops that come out by their ratios.</summary>
        JsonObject AreaReward(List<int> groupCodes)
        {
            var reward = new JsonObject { ["money"] = 0, ["exp"] = 0, ["items"] = new JsonArray() };
            foreach (var group in groupCodes.Select(c => S.MasterRow("enemy_group_masters", c)).Where(g => g != null))
            {
                reward["money"] = IntOf(reward, "money") + IntOf(group, "money");
                reward["exp"] = IntOf(reward, "exp") + IntOf(group, "exp");
                foreach (JsonObject drop in group["drop_item_masters"] as JsonArray ?? new JsonArray())
                {
                    if (_random.Next(100) < IntOf(drop, "drop_ratio"))
                    {
                        reward["items"].AsArray().Add(new JsonObject { ["code"] = IntOf(drop, "item_code"), ["kind"] = 0, ["num"] = IntOf(drop, "drop_num", 1) });
                    }
                }
            }
            return reward;
        }

        const int QUEST_STATUS_CHALLENGING = 1;
        const int QUEST_STATUS_ACHIEVED = 2;
        const int QUEST_STATUS_CLAIMED = 3;
        /// <summary>Rank exp a claimed quest brings; a rank takes next_rank_up_exp.</summary>
        const int QUEST_RANK_EXP = 10;
        const int QUEST_KIND_SPEED_RUN = 3;
        const int QUEST_KIND_AREA = 5;
        const int QUEST_KIND_MAIN_AREA = 6;
        const int QUEST_KIND_SHIKIHIME_AREA = 7;

        List<JsonObject> OpenQuests(Player player)
        {
            return Stored(player, "quests").Select(n => n.AsObject())
                .Where(q => IntOf(q, "status") != QUEST_STATUS_CLAIMED && S.MasterRow("quest_masters", IntOf(q, "quest_code")) != null).ToList();
        }

        void ClaimQuest(Player player, JsonObject quest)
        {
            var master = S.MasterRow("quest_masters", (int)quest["quest_code"]);
            AddItem(player, IntOf(master, "reward_item_code"), IntOf(master, "reward_item_amount"));
            quest["status"] = QUEST_STATUS_CLAIMED;
            player.SetInt("rank_exp", player.GetInt("rank_exp") + QUEST_RANK_EXP);
            player.SetInt("current_rank_exp", player.GetInt("current_rank_exp") + QUEST_RANK_EXP);
            var next = Math.Max(1, player.GetInt("next_rank_up_exp"));
            while (player.GetInt("current_rank_exp") >= next)
            {
                player.SetInt("current_rank_exp", player.GetInt("current_rank_exp") - next);
                player.SetInt("rank", player.GetInt("rank") + 1);
            }
        }

        JsonObject QuestClaimBody(Player player)
        {
            var body = RankBody(player);
            body["next_challenge_quest"] = NextChallengeQuest(player);
            return body;
        }

        /// <summary>
        /// A won area (or a speed run, area null) counts for the quests and title conditions of
        /// its kind: any area (kind_code 0 or that area), a main-story area, a character-story area.
        /// </summary>
        void CountProgress(Player player, JsonObject area, int speedRunCode = 0)
        {
            var region = area == null ? null : S.MasterRow("region_masters", IntOf(area, "region_code"));
            Func<int, int, bool> counts = (kind, kindCode) => {
                if (area == null) return kind == QUEST_KIND_SPEED_RUN && (kindCode == 0 || kindCode == speedRunCode);
                if (kind == QUEST_KIND_AREA) return kindCode == 0 || kindCode == (int)area["code"];
                if (kind == QUEST_KIND_MAIN_AREA) return IntOf(region, "kind") == REGION_KIND_MAIN && kindCode == (int)area["code"];
                if (kind == QUEST_KIND_SHIKIHIME_AREA) return IntOf(region, "kind") == REGION_KIND_CHAR && kindCode == (int)area["code"];
                return false;
            };
            foreach (var quest in OpenQuests(player).Where(q => IntOf(q, "status") == QUEST_STATUS_CHALLENGING))
            {
                var master = S.MasterRow("quest_masters", (int)quest["quest_code"]);
                if (!counts(IntOf(master, "kind"), IntOf(master, "kind_code"))) continue;
                quest["kind_amount"] = IntOf(quest, "kind_amount") + 1;
                if (IntOf(quest, "kind_amount") >= Math.Max(1, IntOf(master, "kind_amount"))) quest["status"] = QUEST_STATUS_ACHIEVED;
            }
            foreach (var titleMaster in S.MasterList("title_masters").Select(n => n.AsObject()))
            {
                var conditions = titleMaster["conditions"] as JsonArray ?? new JsonArray();
                if (!conditions.Any(c => counts(IntOf(c.AsObject(), "kind"), IntOf(c.AsObject(), "kind_code")))) continue;
                var title = Find(Stored(player, "titles"), "title_code", (int)titleMaster["code"]);
                if (title == null)
                {
                    title = new JsonObject { ["title_code"] = (int)titleMaster["code"], ["status"] = 0, ["conditions"] = new JsonArray() };
                    Stored(player, "titles").Add(title);
                }
                foreach (JsonObject condition in conditions)
                {
                    var held = Find(title["conditions"].AsArray(), "title_condition_code", (int)condition["code"]);
                    if (held == null)
                    {
                        held = new JsonObject { ["title_condition_code"] = (int)condition["code"], ["kind_amount"] = 0, ["achieved_at"] = null };
                        title["conditions"].AsArray().Add(held);
                    }
                    if (held["achieved_at"] != null || !counts(IntOf(condition, "kind"), IntOf(condition, "kind_code"))) continue;
                    held["kind_amount"] = IntOf(held, "kind_amount") + 1;
                    if (IntOf(held, "kind_amount") >= Math.Max(1, IntOf(condition, "kind_amount"))) held["achieved_at"] = Now();
                }
                if (conditions.All(c => Find(title["conditions"].AsArray(), "title_condition_code", (int)c["code"])?["achieved_at"] != null)) title["status"] = 1;
            }
        }

        static int IntOf(JsonObject row, string key, int fallback = 0)
        {
            return row == null || row[key] == null ? fallback : (int)row[key];
        }

        /// <summary>A row picked at random by its "weight"; null when no row has any.</summary>
        JsonObject PickByWeight(IEnumerable<JsonObject> rows)
        {
            var weighted = rows.Where(row => IntOf(row, "weight") > 0).ToList();
            var roll = _random.Next(weighted.Sum(row => IntOf(row, "weight")));
            return weighted.FirstOrDefault(row => (roll -= IntOf(row, "weight")) < 0);
        }

        // ---- towers (TowerProxy), rankings (RankingProxy)

        void AddTowerRoutes()
        {
            // TowerProxy.Load: the tower masters (masters.json tower_masters).
            Get("towers", Need.Player, r => Array(S.MasterList("tower_masters").Select(n => n.AsObject())));

            // TowerProxy.EnterTower: the player's progress in the tower, begun at its first area.
            Get("towers/{code}", Need.Player, r => {
                var tower = Tower(r.Player, r.Arg("code"));
                if (tower == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しない塔です。");
                return tower.DeepClone();
            });

            // TowerProxy.AttackWall {area_code, unit_ids}: each unit strikes with the wall's stat
            // (wall_master kind 1 HP, 2 physical, 3 magical offence) less its required_power; a
            // unit fallen in the tower cannot. The wall down opens the next area.
            Post("towers/attack_wall", Need.Player, r => {
                var area = S.MasterRow("area_masters", Int(r.Body, "area_code"));
                var wall = area == null ? null : area["wall_master"] as JsonObject;
                var region = area == null ? null : S.MasterRow("region_masters", IntOf(area, "region_code"));
                var tower = region == null ? null : Tower(r.Player, IntOf(region, "tower_code"));
                if (wall == null || tower == null || IntOf(tower, "current_area_code") != (int)area["code"]) throw new ApiException(STATUS_PLAYER_ERROR, "攻撃できない城壁です。");
                var stat = IntOf(wall, "kind") == 1 ? "max_hp" : IntOf(wall, "kind") == 2 ? "total_physical_offence" : "total_magical_offence";
                var damage = 0;
                foreach (var id in (r.Body["unit_ids"] as JsonArray ?? new JsonArray()).Select(n => (int)n))
                {
                    var unit = r.Player.Unit(id);
                    var towerUnit = Find(tower["units"].AsArray(), "unit_id", id);
                    if (unit == null || (towerUnit != null && IntOf(towerUnit, "hp") <= 0)) continue;
                    damage += Math.Max(0, IntOf(unit, stat) - IntOf(wall, "required_power"));
                }
                var progress = AreaProgress(r.Player, (int)area["code"]);
                if (progress == null)
                {
                    progress = new JsonObject {
                        ["area_code"] = (int)area["code"], ["wall_hp"] = IntOf(wall, "hp"), ["reward_received_at"] = null,
                        ["first_mission_finished_at"] = null, ["second_mission_finished_at"] = null, ["last_mission_finished_at"] = null,
                    };
                    Stored(r.Player, "areas").Add(progress);
                }
                progress["wall_hp"] = Math.Max(0, IntOf(progress, "wall_hp") - damage);
                if (IntOf(progress, "wall_hp") == 0) OpenNextArea(r.Player, area);
                return progress.DeepClone();
            });

            // TowerProxy.OpenChest {tower_chest_id}: the contents of a chest of the tower and the
            // area that dropped it (masters.json tower_chest_items) go to the inventory.
            Post("towers/open_chest", Need.Player, r => {
                var id = Int(r.Body, "tower_chest_id");
                var tower = Stored(r.Player, "towers").Select(n => n.AsObject()).FirstOrDefault(t => Find(t["chests"].AsArray(), "id", id) != null);
                if (tower == null) throw new ApiException(STATUS_PLAYER_ERROR, "宝箱は開封済みです。");
                var chest = Find(tower["chests"].AsArray(), "id", id);
                tower["chests"].AsArray().Remove(chest);
                var items = new JsonArray();
                foreach (var content in S.MasterList("tower_chest_items").Select(n => n.AsObject())
                    .Where(c => IntOf(c, "tower_code") == IntOf(tower, "tower_code") && IntOf(c, "area_code") == IntOf(chest, "area_code")))
                {
                    var row = AddItem(r.Player, IntOf(content, "item_code"), IntOf(content, "num", 1));
                    items.Add(new JsonObject { ["id"] = row == null ? 0 : (int)row["id"], ["item_code"] = IntOf(content, "item_code"), ["num"] = IntOf(content, "num", 1) });
                }
                return items;
            });

            // TowerProxy.ReviveUnit / ReviveUnitWithItem {tower_unit_id[], item_code?}: fallen
            // units back to full; free once need_hours_to_revive_tower_unit (read in seconds, as
            // the client reads it) has passed since the last revive, else paid with the item.
            Post("towers/revive_unit", Need.Player, r => {
                var ids = (r.Body["tower_unit_id"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                var tower = Stored(r.Player, "towers").Select(n => n.AsObject()).FirstOrDefault(t => ids.Count > 0 && ids.All(id => Find(t["units"].AsArray(), "id", id) != null));
                if (tower == null) throw new ApiException(STATUS_PLAYER_ERROR, "蘇生する式姫を選んでください。");
                var itemCode = Int(r.Body, "item_code");
                if (itemCode != 0)
                {
                    var item = r.Player.Item(itemCode);
                    if (item == null || (int)item["num"] < 1) throw new ApiException(STATUS_PLAYER_ERROR, "アイテムが足りません。");
                    item["num"] = (int)item["num"] - 1;
                }
                else
                {
                    var last = tower["last_revived_at"] == null ? DateTimeOffset.MinValue : DateTimeOffset.Parse((string)tower["last_revived_at"]);
                    if (DateTimeOffset.Now - last < TimeSpan.FromSeconds(IntOf(S.Masters, "need_hours_to_revive_tower_unit"))) throw new ApiException(STATUS_PLAYER_ERROR, "まだ蘇生できません。");
                    tower["last_revived_at"] = Now();
                }
                foreach (var id in ids)
                {
                    var towerUnit = Find(tower["units"].AsArray(), "id", id);
                    var unit = r.Player.Unit(IntOf(towerUnit, "unit_id"));
                    towerUnit["hp"] = IntOf(unit, "max_hp", 1);
                    towerUnit["mp"] = IntOf(unit, "max_mp");
                }
                return new JsonObject();
            });

            // TowerProxy.ResetEventTower {code}: an event tower back to its first area, once until
            // reset again.
            Post("towers/reset_event_tower", Need.Player, r => {
                var code = Int(r.Body, "code");
                var master = S.MasterRow("tower_masters", code);
                var tower = Tower(r.Player, code);
                if (master == null || master["event"] == null || !(bool)master["event"] || !(bool)tower["can_event_reset"]) throw new ApiException(STATUS_PLAYER_ERROR, "階層リセットはできません。");
                tower["current_area_code"] = FirstArea(rg => IntOf(rg, "kind") == REGION_KIND_TOWER && IntOf(rg, "tower_code") == code);
                tower["can_event_reset"] = false;
                return tower.DeepClone();
            });

            // RankingProxy.LoadRanking ?kind&kind_code&category[&count]: the players by how far
            // they are in the tower (kind 1), or by speed-run best time (kind 2).
            Get("rankings", Need.Player, r => {
                var kind = QueryInt(r, "kind");
                var kindCode = QueryInt(r, "kind_code");
                var count = QueryInt(r, "count");
                var rankings = Ranking(kind, kindCode);
                var self = rankings.FirstOrDefault(row => (int)row["ranker_id"] == r.Player.Id);
                var category = S.MasterRow("ranking_category_masters", QueryInt(r, "category"));
                return new JsonObject {
                    ["self_ranking"] = self == null ? null : self.DeepClone(),
                    ["count"] = rankings.Count,
                    ["category"] = category == null ? null : (JsonNode)(int)category["code"],
                    ["rankings"] = Array(count > 0 ? rankings.Take(count) : rankings),
                    ["beginning_at"] = category == null || category["beginning_at"] == null ? null : category["beginning_at"].DeepClone(),
                    ["end_at"] = category == null || category["end_at"] == null ? null : category["end_at"].DeepClone(),
                };
            });

            // RankingProxy.LoadRankingRewards: the category's rewards (masters.json ranking_reward_masters).
            Get("rankings/reward", Need.Player, r => Array(S.MasterList("ranking_reward_masters").Select(n => n.AsObject())
                .Where(row => IntOf(row, "ranking_category_code") == QueryInt(r, "category"))));
        }

        const int RANKING_KIND_TOWER = 1;
        const int RANKING_KIND_SPEED_RUN = 2;

        List<JsonObject> Ranking(int kind, int kindCode)
        {
            var rows = new List<KeyValuePair<Player, int>>();
            foreach (var player in S.Players.Values)
            {
                if (kind == RANKING_KIND_TOWER)
                {
                    var tower = Find(Stored(player, "towers"), "tower_code", kindCode);
                    if (tower != null) rows.Add(new KeyValuePair<Player, int>(player, IntOf(tower, "current_area_code")));
                }
                else if (kind == RANKING_KIND_SPEED_RUN)
                {
                    var speedRun = Find(Stored(player, "speed_runs"), "code", kindCode);
                    if (speedRun != null && IntOf(speedRun, "best_time") > 0) rows.Add(new KeyValuePair<Player, int>(player, -IntOf(speedRun, "best_time")));
                }
            }
            var rank = 0;
            return rows.OrderByDescending(p => p.Value).Select(p => new JsonObject {
                ["rank"] = ++rank,
                ["ranker_id"] = p.Key.Id,
                ["ranker_name"] = p.Key.Name,
                ["ranker_appearance_code"] = p.Key.GetInt("favorite_appearance_code"),
                ["ranker_rank"] = p.Key.GetInt("rank"),
                ["ranker_power"] = p.Key.Units.Sum(u => IntOf(u, "power")),
                // The tower's area code reached, or the best time in msec (RankingVO.score).
                ["value"] = (kind == RANKING_KIND_TOWER ? p.Value : -p.Value).ToString(),
                ["ranked_at"] = Now(),
            }).ToList();
        }

        static int QueryInt(Request r, string key)
        {
            int value;
            return int.TryParse(r.Query(key), out value) ? value : 0;
        }

        /// <summary>
        /// After a tower battle the units keep the HP and MP they ended with; a win there drops a
        /// chest of that area (answered as tower_chest, opened on the map).
        /// </summary>
        void TowerAfterBattle(Player player, JsonObject area, BattleSim.Battle battle, bool won, JsonObject body)
        {
            var region = S.MasterRow("region_masters", IntOf(area, "region_code"));
            if (region == null || IntOf(region, "kind") != REGION_KIND_TOWER || battle == null) return;
            var tower = Tower(player, IntOf(region, "tower_code"));
            foreach (var left in battle.UnitsLeft)
            {
                var towerUnit = Find(tower["units"].AsArray(), "unit_id", left.Id);
                if (towerUnit == null)
                {
                    towerUnit = new JsonObject { ["id"] = tower["units"].AsArray().Select(n => IntOf(n.AsObject(), "id")).DefaultIfEmpty(0).Max() + 1, ["unit_id"] = left.Id };
                    tower["units"].AsArray().Add(towerUnit);
                }
                towerUnit["hp"] = left.Hp;
                towerUnit["mp"] = left.Mp;
            }
            if (!won) return;
            var chest = new JsonObject {
                ["id"] = Stored(player, "towers").SelectMany(t => t["chests"].AsArray()).Select(n => IntOf(n.AsObject(), "id")).DefaultIfEmpty(0).Max() + 1,
                ["dropped_at"] = Now(),
                ["area_code"] = (int)area["code"],
            };
            tower["chests"].AsArray().Add(chest);
            body["tower_chest"] = chest.DeepClone();
        }

        // ---- events, sub stories, speed runs (EventProxy, SubStoryProxy, SpeedRunProxy)

        void AddEventRoutes()
        {
            // EventProxy.Load: the player's progress in the event, begun at its first area.
            Get("events/{code}", Need.Player, r => {
                var progress = EventProgress(r.Player, r.Arg("code"));
                if (progress == null) throw new ApiException(STATUS_PLAYER_ERROR, "開催していないイベントです。");
                return progress.DeepClone();
            });

            // SubStoryProxy.EnterSubStory: the player's progress in the sub story.
            Get("sub_stories/{code}", Need.Player, r => {
                var progress = SubStoryProgress(r.Player, r.Arg("code"));
                if (progress == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しないストーリーです。");
                return progress.DeepClone();
            });

            // SpeedRunProxy.LoadSpeedRun: the speed runs on now (masters.json speed_run_masters),
            // with the player's best time.
            Get("speed_runs", Need.Player, r => {
                var list = new JsonArray();
                foreach (var master in S.MasterList("speed_run_masters").Select(n => n.AsObject()))
                {
                    var run = master.DeepClone().AsObject();
                    var own = Find(Stored(r.Player, "speed_runs"), "code", (int)master["code"]);
                    run["best_time"] = IntOf(own, "best_time");
                    list.Add(run);
                }
                return list;
            });

            // BattleProxy.EnterSpeedRun {code, party_indexes}: a battle against the run's enemy
            // groups (kind SPEED_RUN parties), started as enemy_pop_solo starts one.
            Post("speed_runs/{code}/enter", Need.Player, r => {
                var master = S.MasterRow("speed_run_masters", r.Arg("code"));
                if (master == null) throw new ApiException(STATUS_PLAYER_ERROR, "開催していない百鬼夜行です。");
                var indexes = (r.Body["party_indexes"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                if (indexes.Count == 0 || indexes.Count > IntOf(master, "party_num", 1)) throw new ApiException(STATUS_PLAYER_ERROR, "パーティを選んでください。");
                r.Player.Data["entered"] = new JsonObject {
                    ["party_kind"] = PARTY_KIND_SPEED_RUN,
                    ["party_indexes"] = new JsonArray(indexes.Select(i => (JsonNode)i).ToArray()),
                };
                if (Find(Stored(r.Player, "speed_runs"), "code", (int)master["code"]) == null)
                {
                    Stored(r.Player, "speed_runs").Add(new JsonObject { ["code"] = (int)master["code"], ["best_time"] = 0 });
                }
                var groups = master["enemy_group_codes"].AsArray().Select(n => (int)n).ToList();
                var reward = AreaReward(groups);
                var battleId = S.NewBattleId();
                r.Player.Data["battle"] = new JsonObject {
                    ["id"] = battleId,
                    ["speed_run_code"] = (int)master["code"],
                    ["mode"] = BATTLE_MODE_BEFORE_START,
                    ["enemy_group_codes"] = new JsonArray(groups.Select(c => (JsonNode)c).ToArray()),
                    ["reward"] = reward.DeepClone(),
                };
                return new JsonObject {
                    ["reward"] = reward,
                    ["battle"] = new JsonObject {
                        ["battle"] = new JsonObject {
                            ["id"] = battleId, ["owner_id"] = r.Player.Id, ["status"] = 0, ["kind"] = 0, ["solo"] = true,
                            ["join_permission"] = 0, ["image_name"] = master["image_name"] == null ? "" : master["image_name"].DeepClone(), ["limit_time"] = 0,
                            ["enemy_group_codes"] = new JsonArray(groups.Select(c => (JsonNode)c).ToArray()),
                        },
                        ["mode"] = BATTLE_MODE_BEFORE_START,
                        ["other_parties"] = new JsonArray(),
                        ["raid_flag"] = false,
                        ["matching"] = null,
                    },
                };
            });
        }

        const int PARTY_KIND_TOWER = 1, PARTY_KIND_SPEED_RUN = 2;
    }
}
