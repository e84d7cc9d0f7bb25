// Stand-in of the game's API server, the start of a solo battle (AreaProxy.EnterArea,
// BattleProxy.EnemyPopSolo, BattleProxy.BattleMode) and the character regions. Battles themselves
// run on the battle server (BattleSim), from what the start keeps in the player's Data["battle"].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        const int BATTLE_MODE_BEFORE_START = 0;

        readonly Random _random = new Random();

        void AddBattleRoutes()
        {
            // AreaProxy.EnterArea {party_kind, party_indexes}
            Post("areas/{code}/enter", Need.Player, r => {
                var code = r.Arg("code");
                var area = S.MasterRow("area_masters", code);
                if (area == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しないエリアです。");
                var requiredAp = area["required_ap"] == null ? 0 : (int)area["required_ap"];
                if (r.Player.GetInt("ap") < requiredAp) throw new ApiException(STATUS_PLAYER_ERROR, "行動力が足りません。");
                var partyKind = Int(r.Body, "party_kind");
                var indexes = (r.Body["party_indexes"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                if (indexes.Count == 0) throw new ApiException(STATUS_PLAYER_ERROR, "パーティを選んでください。");
                foreach (var index in indexes)
                {
                    if (!r.Player.Parties.Any(p => (int)p["kind"] == partyKind && (int)p["index"] == index))
                    {
                        throw new ApiException(STATUS_PLAYER_ERROR, "パーティが見つかりません。");
                    }
                }
                r.Player.Data["entered"] = new JsonObject {
                    ["area_code"] = code,
                    ["party_kind"] = partyKind,
                    ["party_indexes"] = new JsonArray(indexes.Select(i => (JsonNode)i).ToArray()),
                };
                return new JsonObject();
            });

            // BattleProxy.EnemyPopSolo {code}: the area's enemy groups, one picked by weight from
            // each of its pick kinds, and the reward they carry.
            Post("battles/enemy_pop_solo", Need.Player, r => {
                var code = Int(r.Body, "code");
                var entered = r.Player.Data["entered"] as JsonObject;
                if (entered == null || (int)entered["area_code"] != code) throw new ApiException(STATUS_PLAYER_ERROR, "エリアに入っていません。");
                var area = S.MasterRow("area_masters", code);

                var groupCodes = new List<int>();
                foreach (var pickKind in (area["enemy_group_pick_kinds"] as JsonArray ?? new JsonArray()).Select(n => (int)n))
                {
                    var picks = S.MasterList("enemy_group_pick_masters").Select(n => n.AsObject())
                        .Where(p => (int)p["pick_kind"] == pickKind).ToList();
                    if (picks.Count == 0) continue;
                    var picked = PickByWeight(picks) ?? picks.Last();
                    groupCodes.Add((int)picked["enemy_group_code"]);
                }
                if (groupCodes.Count == 0) throw new ApiException(STATUS_PLAYER_ERROR, "このエリアには敵がいません。");

                var money = 0;
                var exp = 0;
                var items = new JsonArray();
                foreach (var groupCode in groupCodes)
                {
                    var group = S.MasterRow("enemy_group_masters", groupCode);
                    money += group["money"] == null ? 0 : (int)group["money"];
                    exp += group["exp"] == null ? 0 : (int)group["exp"];
                    foreach (JsonObject drop in group["drop_item_masters"].AsArray())
                    {
                        if (_random.Next(100) < (int)drop["drop_ratio"])
                        {
                            items.Add(new JsonObject {
                                ["code"] = (int)drop["item_code"],
                                ["kind"] = 0,
                                ["num"] = drop["drop_num"] == null ? 1 : (int)drop["drop_num"],
                            });
                        }
                    }
                }

                var battleId = S.NewBattleId();
                var battle = new JsonObject {
                    ["id"] = battleId,
                    ["owner_id"] = r.Player.Id,
                    ["status"] = 0,
                    ["kind"] = 0,
                    ["solo"] = true,
                    ["join_permission"] = 0,
                    ["area_code"] = code,
                    ["image_name"] = area["image_name"] == null ? "" : area["image_name"].DeepClone(),
                    ["limit_time"] = 0,
                    ["enemy_group_codes"] = new JsonArray(groupCodes.Select(c => (JsonNode)c).ToArray()),
                };
                var reward = new JsonObject { ["money"] = money, ["exp"] = exp, ["items"] = items };
                r.Player.Data["battle"] = new JsonObject {
                    ["id"] = battleId,
                    ["area_code"] = code,
                    ["mode"] = BATTLE_MODE_BEFORE_START,
                    ["enemy_group_codes"] = new JsonArray(groupCodes.Select(c => (JsonNode)c).ToArray()),
                    ["reward"] = reward.DeepClone(),
                };
                return new JsonObject {
                    ["reward"] = reward,
                    ["battle"] = new JsonObject {
                        ["battle"] = battle,
                        ["mode"] = BATTLE_MODE_BEFORE_START,
                        ["other_parties"] = new JsonArray(),
                        ["raid_flag"] = false,
                        ["matching"] = null,
                    },
                };
            });

            // BattleProxy.BattleMode: the mode of the player's current battle.
            Get("battles/battle_mode", Need.Player, r => {
                var battle = r.Player.Data["battle"] as JsonObject;
                return new JsonObject { ["mode"] = battle == null ? -1 : (int)battle["mode"] };
            });

            // AreaProxy.UpdateCharRegions
            Get("areas/char_regions", Need.Player, r => r.Player.Data["regions"].DeepClone());
        }
    }
}
