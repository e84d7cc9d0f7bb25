// Stand-in of the game's API server, the raids (co-op battles): the bosses on show
// (MatchingProxy.LoadOpenPossibleEnemyList), the rooms (MatchingProxy: Load, Create, Join,
// SearchSecretRoom, Cancel, Quit, Stamp, poll, CallGhost) with the realtime pushes the client reads
// on /matching/list and /matching/{id} (MatchingEventHandler), and the raid battle: its start
// (BattleProxy.EnemyPop, with the scene_load_info push to the members), a member's entry
// (MatchJoin) and its end (Finish, Surrender); RaidBattleSim fights it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        /// <summary>How long a room recruits (its left_sec when made).</summary>
        const int RAID_RECRUIT_SEC = 300;
        const int RAID_MAX_MEMBER_NUM = 3;
        const int RAID_MIN_MEMBER_NUM = 1;

        /// <summary>MatchingVO.STATUS (BATTLING, QUIT), and the recruiting state that comes before them.</summary>
        const int MATCHING_RECRUITING = 1;
        const int MATCHING_BATTLING = 3;
        const int MATCHING_QUIT = 5;

        const int RAID_KIND_EVENT = 3;
        /// <summary>DropItem.DropType</summary>
        const int RAID_DROP_OWNER = 0;
        const int RAID_DROP_MEMBER = 1;
        const int RAID_DROP_BONUS = 2;
        const int JOB_KIND_SWORD = 1;

        static readonly string[] RAID_DIFFICULTY_NAMES = { "easy", "normal", "hard", "very_hard", "super_hard", "extreme_hard" };

        /// <summary>A member of a room: a player with the party they bring, or a ghost (a copy of another player's party).</summary>
        class RaidMember
        {
            public Player Player;
            public int PartyIndex;
            public bool Ghost;
        }

        /// <summary>A raid room (a matching) from its making to the start of its battle.</summary>
        class RaidRoom
        {
            public int Id;
            public JsonObject Raid;
            public int Difficulty;
            public string SecretKey = "";
            public int Status = MATCHING_RECRUITING;
            public DateTimeOffset CreatedAt = DateTimeOffset.Now;
            public readonly List<RaidMember> Members = new List<RaidMember>();

            public RaidMember Owner { get { return Members[0]; } }
            public int RaidCode { get { return (int)Raid["code"]; } }
            public string Channel { get { return "/matching/" + Id; } }

            public int LeftSec
            {
                get { return Math.Max(0, RAID_RECRUIT_SEC - (int)(DateTimeOffset.Now - CreatedAt).TotalSeconds); }
            }

            public bool Open { get { return Status == MATCHING_RECRUITING && LeftSec > 0; } }

            public int RequiredRank { get { return RaidInt(Raid, RaidDifficultyKey(Difficulty) + "_required_rank"); } }

            public RaidMember Member(int playerId)
            {
                return Members.FirstOrDefault(m => !m.Ghost && m.Player.Id == playerId);
            }
        }

        readonly List<RaidRoom> _raidRooms = new List<RaidRoom>();
        int _nextRaidRoomId = 1;
        RaidBattleSim _raidBattleSim;

        void AddRaidRoutes()
        {
            _raidBattleSim = new RaidBattleSim(_server);
            _server.Realtime.Published += _raidBattleSim.Published;

            // MatchingProxy.LoadOpenPossibleEnemyList {drop_type}: the raid bosses held now.
            Post("matchings/open_possible_enemy_list", Need.Player, r => {
                var now = DateTimeOffset.Now;
                var list = new JsonArray();
                foreach (JsonObject raid in S.MasterList("rails_masters"))
                {
                    if (raid["beginning_at"] != null && DateTimeOffset.Parse((string)raid["beginning_at"]) > now) continue;
                    if (raid["end_at"] != null && DateTimeOffset.Parse((string)raid["end_at"]) < now) continue;
                    var row = raid.DeepClone().AsObject();
                    row["event"] = RaidInt(raid, "kind") == RAID_KIND_EVENT;
                    list.Add(row);
                }
                return list;
            });

            // MatchingProxy.Create {code, party_index, difficulty, secret_key?}
            Post("matchings", Need.Player, r => {
                var raid = S.MasterRow("rails_masters", Int(r.Body, "code"));
                if (raid == null) throw new ApiException(STATUS_PLAYER_ERROR, "現在その協力戦は開催されていません。");
                var difficulty = Int(r.Body, "difficulty");
                if (difficulty < 1 || difficulty > RAID_DIFFICULTY_NAMES.Length || RaidInt(raid, RaidDifficultyKey(difficulty) + "_enemy_group_code") <= 0)
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "その難易度はありません。");
                }
                var room = new RaidRoom { Id = _nextRaidRoomId++, Raid = raid, Difficulty = difficulty };
                if (r.Player.GetInt("rank") < room.RequiredRank) throw new ApiException(STATUS_PLAYER_ERROR, "ランクが足りません。");
                if (RaidInt(raid, "able_to_use_item") == 0 && r.Player.GetInt("ap") < RaidInt(raid, "required_ap"))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "募集に必要な行動力が足りません。");
                }
                var partyIndex = Int(r.Body, "party_index");
                RaidParty(r.Player, RaidInt(raid, "group_code"), partyIndex);
                var secretKey = Str(r.Body, "secret_key");
                if (!string.IsNullOrEmpty(secretKey))
                {
                    if (_raidRooms.Any(other => other.Open && other.SecretKey == secretKey))
                    {
                        throw new ApiException(STATUS_PLAYER_ERROR, "そのあいことばの部屋はすでにあります。");
                    }
                    room.SecretKey = secretKey;
                }

                LeaveRaidRoom(r.Player);
                room.Members.Add(new RaidMember { Player = r.Player, PartyIndex = partyIndex });
                _raidRooms.Add(room);
                if (room.SecretKey.Length == 0)
                {
                    var news = RaidRoomJson(room);
                    news["command_type"] = "new";
                    _server.Realtime.Publish("/matching/list", news);
                }
                return RaidRoomJson(room);
            });

            // MatchingProxy.Load: the open rooms the player may join (not secret ones, not their own).
            Get("matchings", Need.Player, r => new JsonObject {
                ["matchings"] = new JsonArray(_raidRooms
                    .Where(room => room.Open && room.SecretKey.Length == 0 && room.Member(r.Player.Id) == null)
                    .Select(room => (JsonNode)RaidRoomJson(room)).ToArray()),
            });

            // MatchingProxy.Join {party_index}
            Post("matchings/{id}/join", Need.Player, r => {
                var room = _raidRooms.FirstOrDefault(m => m.Id == r.Arg("id"));
                if (room == null || !room.Open) throw new ApiException(STATUS_PLAYER_ERROR, "この部屋の募集は終了しました。");
                if (room.Member(r.Player.Id) != null) return RaidRoomJson(room);
                if (room.Members.Count >= RAID_MAX_MEMBER_NUM) throw new ApiException(STATUS_PLAYER_ERROR, "この部屋は満員です。");
                if (r.Player.GetInt("rank") < room.RequiredRank) throw new ApiException(STATUS_PLAYER_ERROR, "ランクが足りません。");
                var partyIndex = Int(r.Body, "party_index");
                RaidParty(r.Player, RaidInt(room.Raid, "group_code"), partyIndex);

                LeaveRaidRoom(r.Player);
                AddRaidMember(room, new RaidMember { Player = r.Player, PartyIndex = partyIndex });
                return RaidRoomJson(room);
            });

            // MatchingProxy.SearchSecretRoom ?secret_key=
            Get("matchings/secret", Need.Player, r => {
                var key = r.Query("secret_key");
                var room = _raidRooms.FirstOrDefault(m => m.Open && m.SecretKey.Length > 0 && m.SecretKey == key);
                if (room == null) throw new ApiException(STATUS_PLAYER_ERROR, "あいことばに合う部屋が見つかりません。");
                return RaidRoomJson(room);
            });

            // MatchingProxy.Cancel: a member leaves the room.
            Post("matchings/cancel", Need.Player, r => {
                LeaveRaidRoom(r.Player);
                return new JsonObject();
            });

            // MatchingProxy.Quit: the owner ends the recruiting.
            Post("matchings/quit", Need.Player, r => {
                LeaveRaidRoom(r.Player);
                return new JsonObject();
            });

            // MatchingProxy.Stamp {stamp_name}: shown to everyone in the player's room.
            Post("matchings/stamp", Need.Player, r => {
                var room = RaidRoomOf(r.Player);
                if (room == null) throw new ApiException(STATUS_PLAYER_ERROR, "部屋に入っていません。");
                var name = Str(r.Body, "stamp_name");
                if (S.MasterList("stamp_masters").All(s => (string)s["name"] != name)) throw new ApiException(STATUS_PLAYER_ERROR, "そのスタンプはありません。");
                _server.Realtime.Publish(room.Channel, new JsonObject {
                    ["command_type"] = "stamp",
                    ["player_id"] = r.Player.Id,
                    ["stamp_name"] = name,
                });
                return new JsonObject();
            });

            // MatchingProxy.poll {matching_id}: the room is still there while it recruits.
            Post("matchings/poll", Need.Player, r => {
                var room = RaidRoomOf(r.Player);
                if (room == null || room.Id != Int(r.Body, "matching_id")) throw new ApiException(STATUS_PLAYER_ERROR, "部屋に入っていません。");
                return new JsonObject { ["left_sec"] = room.LeftSec };
            });

            // MatchingProxy.CallGhost {matching_id}: a helper joins, a copy of another player's party.
            Post("matchings/{id}/ghost_join", Need.Player, r => {
                var room = _raidRooms.FirstOrDefault(m => m.Id == r.Arg("id"));
                if (room == null || !room.Open || room.Owner.Player != r.Player) throw new ApiException(STATUS_PLAYER_ERROR, "この部屋の募集は終了しました。");
                if (room.Members.Count >= RAID_MAX_MEMBER_NUM) throw new ApiException(STATUS_PLAYER_ERROR, "既にメンバーが一杯です。");
                var groupCode = RaidInt(room.Raid, "group_code");
                var ghost = S.Players.Values
                    .Where(p => room.Members.All(m => m.Player != p))
                    .Select(p => new RaidMember {
                        Player = p,
                        PartyIndex = p.Parties.Where(party => (int)party["kind"] == groupCode && RaidPartyUnits(p, party).Count > 0)
                            .Select(party => (int)party["index"]).DefaultIfEmpty(-1).First(),
                        Ghost = true,
                    })
                    .FirstOrDefault(m => m.PartyIndex >= 0);
                if (ghost == null) throw new ApiException(STATUS_PLAYER_ERROR, "呼べる助っ人がいません。");
                AddRaidMember(room, ghost);
                return new JsonObject();
            });

            // BattleProxy.EnemyPop {code, member_num}: the owner starts the room's battle.
            Post("battles/enemy_pop", Need.Player, r => {
                var room = RaidRoomOf(r.Player);
                if (room == null || room.Owner.Player != r.Player || room.Status != MATCHING_RECRUITING || room.RaidCode != Int(r.Body, "code"))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "この部屋の募集は終了しました。");
                }
                room.Status = MATCHING_BATTLING;
                if (room.SecretKey.Length == 0)
                {
                    _server.Realtime.Publish("/matching/list", new JsonObject { ["command_type"] = "delete", ["matching_id"] = room.Id });
                }
                var start = StartRaidBattle(room);
                _server.Realtime.Publish(room.Channel, new JsonObject { ["command_type"] = "scene_load_info", ["info"] = start["battle"].DeepClone() });
                return start;
            });

            // BattleProxy.MatchJoin: a member enters the battle their room started, with the reward it carries for them.
            Post("battles/match_join", Need.Player, r => {
                var battle = RaidBattleOf(r.Player);
                if (battle == null || battle.Over) throw new ApiException(STATUS_PLAYER_ERROR, "バトルは終了しています。");
                _raidBattleSim.Join(battle, r.Player);
                var started = r.Player.Data["battle"].AsObject();
                started["mode"] = RaidBattleSim.RAID_MODE_ENTERED;
                return new JsonObject { ["reward"] = started["reward"].DeepClone() };
            });

            // BattleProxy.Finish and Surrender: a raid battle ends here, any other battle at the
            // route a later file registered for the same call.
            Post("battles/finish", Need.Player, r => RaidStarted(r.Player) ? FinishRaidBattle(r.Player, false) : LaterRoute(r, "POST", "battles/finish"));
            Post("battles/surrender", Need.Player, r => RaidStarted(r.Player) ? FinishRaidBattle(r.Player, true) : LaterRoute(r, "POST", "battles/surrender"));
        }

        /// <summary>The answer of the next route registered for the same call, if another file registered one.</summary>
        JsonNode LaterRoute(Request r, string method, string path)
        {
            var later = _routes.Where(route => route.Method == method && string.Join("/", route.Segments) == path).Skip(1).FirstOrDefault();
            if (later == null) throw new ApiException(STATUS_PLAYER_ERROR, "バトルは終了しています。");
            return later.Handler(r);
        }

        /// <summary>
        /// Makes the room's battle and answers its start as BattleProxy.ParseBattleStart reads it:
        /// the battle with the difficulty's enemy group, every member's party (the client keeps its
        /// own and builds the others), raid_flag, the matching, and the reward it carries.
        /// </summary>
        JsonObject StartRaidBattle(RaidRoom room)
        {
            var groupCode = RaidInt(room.Raid, RaidDifficultyKey(room.Difficulty) + "_enemy_group_code");
            var group = S.MasterRow("enemy_group_masters", groupCode);
            var battleId = S.NewBattleId();
            var parties = new JsonArray();
            foreach (var member in room.Members)
            {
                parties.Add(new JsonObject {
                    ["player_id"] = member.Player.Id,
                    ["player_name"] = member.Player.Name,
                    ["player_rank"] = member.Player.GetInt("rank"),
                    ["favorite_appearance_code"] = member.Player.GetInt("favorite_appearance_code"),
                    ["ghost"] = member.Ghost,
                    ["units"] = Array(RaidMemberUnits(room, member)),
                });
            }
            _raidBattleSim.Open(battleId, room.Channel, room.Owner.Player.Id, groupCode,
                room.Members.Select(m => Tuple.Create(m.Player, m.Ghost, RaidMemberUnits(room, m))).ToList());

            foreach (var member in room.Members.Where(m => !m.Ghost))
            {
                member.Player.Data["battle"] = new JsonObject {
                    ["id"] = battleId,
                    ["raid_code"] = room.RaidCode,
                    ["matching_id"] = room.Id,
                    ["mode"] = RaidBattleSim.RAID_MODE_STARTED,
                    ["reward"] = new JsonObject {
                        ["money"] = group["money"] == null ? 0 : (int)group["money"],
                        ["exp"] = group["exp"] == null ? 0 : (int)group["exp"],
                        ["items"] = RaidDrops(group, member == room.Owner),
                    },
                };
            }
            return new JsonObject {
                ["reward"] = room.Owner.Player.Data["battle"]["reward"].DeepClone(),
                ["battle"] = new JsonObject {
                    ["battle"] = new JsonObject {
                        ["id"] = battleId,
                        ["owner_id"] = room.Owner.Player.Id,
                        ["matching_id"] = room.Id,
                        ["status"] = 0,
                        ["kind"] = RaidInt(room.Raid, "kind"),
                        ["solo"] = false,
                        ["join_permission"] = 0,
                        ["area_code"] = 0,
                        ["image_name"] = room.Raid["image_name"] == null ? "" : room.Raid["image_name"].DeepClone(),
                        ["limit_time"] = 0,
                        ["enemy_group_codes"] = new JsonArray(groupCode),
                    },
                    ["mode"] = BATTLE_MODE_BEFORE_START,
                    ["other_parties"] = parties,
                    ["raid_flag"] = true,
                    ["matching"] = RaidRoomJson(room),
                },
            };
        }

        /// <summary>Whether the player's last battle (their Data["battle"]) is a raid's.</summary>
        static bool RaidStarted(Player player)
        {
            var started = player.Data["battle"] as JsonObject;
            return started != null && started["raid_code"] != null;
        }

        /// <summary>The raid battle the player is in, or null.</summary>
        RaidBattleSim.Battle RaidBattleOf(Player player)
        {
            return RaidStarted(player) ? _raidBattleSim.Find((int)player.Data["battle"]["id"]) : null;
        }

        /// <summary>
        /// Ends the player's part in a raid battle: the result reads the battle's time, the enemies
        /// defeated and what each unit did; the owner pays the raid's AP (or item) whatever the
        /// outcome; a win brings the reward the player's start carried (money, items, the units'
        /// exp). The owner's surrender loses the battle for everyone in it.
        /// </summary>
        JsonObject FinishRaidBattle(Player player, bool surrender)
        {
            var started = player.Data["battle"].AsObject();
            if (started["finished"] != null) throw new ApiException(STATUS_PLAYER_ERROR, "バトルは終了しています。");
            var battle = _raidBattleSim.Find((int)started["id"]);
            if (surrender && battle != null && battle.OwnerId == player.Id) _raidBattleSim.Surrender(battle);
            var won = !surrender && battle != null && battle.Over && battle.Won;
            started["mode"] = RaidBattleSim.RAID_MODE_COMPLETED;
            started["finished"] = true;

            var body = new JsonObject {
                ["won"] = won,
                ["ap"] = 0,
                ["required_item_code"] = 0,
                ["required_item_num"] = 0,
                ["defeat_count"] = battle == null ? 0 : battle.DefeatCount,
                ["total_time"] = battle == null ? 0 : battle.ElapsedMsec,
                ["reward"] = null,
                ["achievement"] = battle == null ? null : BattleSimBase.Achievement(battle),
                ["area"] = null,
            };
            var raid = S.MasterRow("rails_masters", (int)started["raid_code"]);
            if (battle != null && battle.OwnerId == player.Id && raid != null)
            {
                if (RaidInt(raid, "able_to_use_item") == 0)
                {
                    var ap = Math.Min(player.GetInt("ap"), RaidInt(raid, "required_ap"));
                    player.SetInt("ap", player.GetInt("ap") - ap);
                    body["ap"] = ap;
                }
                else
                {
                    var item = player.Item(RaidInt(raid, "required_item_code"));
                    var num = item == null ? 0 : Math.Min((int)item["num"], RaidInt(raid, "required_item_num"));
                    if (item != null) item["num"] = (int)item["num"] - num;
                    body["required_item_code"] = RaidInt(raid, "required_item_code");
                    body["required_item_num"] = num;
                }
            }
            if (won)
            {
                var reward = started["reward"].AsObject();
                player.SetInt("money", player.GetInt("money") + RaidInt(reward, "money"));
                foreach (JsonObject drop in reward["items"].AsArray())
                {
                    var item = player.Item((int)drop["code"]);
                    if (item != null)
                    {
                        item["num"] = (int)item["num"] + RaidInt(drop, "num");
                    }
                    else
                    {
                        player.Data["items"].AsArray().Add(new JsonObject { ["id"] = S.NewItemId(), ["item_code"] = (int)drop["code"], ["num"] = RaidInt(drop, "num") });
                    }
                }
                foreach (var unit in battle.PartyOf(player.Id).Units.Select(u => player.Unit(u.Id)).Where(u => u != null))
                {
                    unit["exp"] = RaidInt(unit, "exp") + RaidInt(reward, "exp");
                }
                body["reward"] = reward.DeepClone();
            }
            body["current_area_code"] = player.GetInt("current_area_code");
            if (battle != null && battle.Parties.Where(p => !p.Ghost).All(p => p.Player.Data["battle"]["finished"] != null)) _raidBattleSim.Close(battle.Id);
            LeaveRaidRoom(player);
            return body;
        }

        /// <summary>The items a member's start carries: an owner rolls the owner's and the bonus drops, a member the members' and the bonus ones.</summary>
        JsonArray RaidDrops(JsonObject group, bool owner)
        {
            var items = new JsonArray();
            foreach (JsonObject drop in group["drop_item_masters"].AsArray())
            {
                var type = RaidInt(drop, "drop_type");
                if (type != RAID_DROP_BONUS && type != (owner ? RAID_DROP_OWNER : RAID_DROP_MEMBER)) continue;
                // drop_ratio is in thousandths (the boss screen shows drop_ratio / 10 %).
                if (_random.Next(1000) >= RaidInt(drop, "drop_ratio")) continue;
                items.Add(new JsonObject { ["code"] = (int)drop["item_code"], ["kind"] = type, ["num"] = drop["drop_num"] == null ? 1 : (int)drop["drop_num"] });
            }
            return items;
        }

        static string RaidDifficultyKey(int difficulty)
        {
            return difficulty < 1 || difficulty > RAID_DIFFICULTY_NAMES.Length ? "none" : RAID_DIFFICULTY_NAMES[difficulty - 1];
        }

        static int RaidInt(JsonObject row, string key)
        {
            var value = row[key];
            if (value == null) return 0;
            if (value.GetValueKind() == System.Text.Json.JsonValueKind.True) return 1;
            if (value.GetValueKind() == System.Text.Json.JsonValueKind.False) return 0;
            return (int)value;
        }

        /// <summary>The player's party of the raid's group at that index, with units, or a refusal.</summary>
        JsonObject RaidParty(Player player, int groupCode, int partyIndex)
        {
            var party = player.Parties.FirstOrDefault(p => (int)p["kind"] == groupCode && (int)p["index"] == partyIndex);
            if (party == null || RaidPartyUnits(player, party).Count == 0) throw new ApiException(STATUS_PLAYER_ERROR, "パーティが見つかりません。");
            return party;
        }

        /// <summary>The units of a party in slot order (empty slots left out).</summary>
        static List<JsonObject> RaidPartyUnits(Player player, JsonObject party)
        {
            return party["party_units"].AsArray()
                .OrderBy(slot => (int)slot["unit_index"])
                .Select(slot => player.Unit((int)slot["unit_id"]))
                .Where(unit => unit != null)
                .ToList();
        }

        List<JsonObject> RaidMemberUnits(RaidRoom room, RaidMember member)
        {
            var party = member.Player.Parties.FirstOrDefault(p => (int)p["kind"] == RaidInt(room.Raid, "group_code") && (int)p["index"] == member.PartyIndex);
            return party == null ? new List<JsonObject>() : RaidPartyUnits(member.Player, party);
        }

        /// <summary>The room the player is in (as owner or member) that has not ended.</summary>
        RaidRoom RaidRoomOf(Player player)
        {
            return _raidRooms.FirstOrDefault(room => room.Member(player.Id) != null);
        }

        void AddRaidMember(RaidRoom room, RaidMember member)
        {
            room.Members.Add(member);
            var join = new JsonObject {
                ["command_type"] = "join",
                ["player"] = PlayerBase(member.Player),
                ["units"] = Array(RaidMemberUnits(room, member)),
            };
            if (member.Ghost) join["ghost"] = true;
            _server.Realtime.Publish(room.Channel, join);
            PublishRaidMembers(room);
        }

        /// <summary>
        /// Takes the player out of their room: an owner ends it (quit to the members, delete from
        /// the list), a member leaves it (leave to the others).
        /// </summary>
        void LeaveRaidRoom(Player player)
        {
            var room = RaidRoomOf(player);
            if (room == null) return;
            if (room.Owner.Player == player)
            {
                _raidRooms.Remove(room);
                if (room.Status != MATCHING_RECRUITING) return;
                room.Status = MATCHING_QUIT;
                _server.Realtime.Publish(room.Channel, new JsonObject { ["command_type"] = "quit" });
                if (room.SecretKey.Length == 0)
                {
                    _server.Realtime.Publish("/matching/list", new JsonObject { ["command_type"] = "delete", ["matching_id"] = room.Id });
                }
                return;
            }
            room.Members.Remove(room.Member(player.Id));
            if (room.Status != MATCHING_RECRUITING) return;
            _server.Realtime.Publish(room.Channel, new JsonObject { ["command_type"] = "leave", ["player_id"] = player.Id });
            PublishRaidMembers(room);
        }

        /// <summary>The room list's update_member push, stamped with its time so a late one loses to a newer.</summary>
        void PublishRaidMembers(RaidRoom room)
        {
            if (room.SecretKey.Length > 0) return;
            _server.Realtime.Publish("/matching/list", new JsonObject {
                ["command_type"] = "update_member",
                ["matching_id"] = room.Id,
                ["published_time"] = DateTimeOffset.Now.ToUnixTimeMilliseconds() / 1000.0,
                ["member_count"] = room.Members.Count,
                ["has_sword_unit"] = RaidHasSwordUnit(room),
                ["required_rank"] = room.RequiredRank,
            });
        }

        bool RaidHasSwordUnit(RaidRoom room)
        {
            return room.Members.Any(m => RaidMemberUnits(room, m).Any(u => u["job_kind"] != null && (int)u["job_kind"] == JOB_KIND_SWORD));
        }

        /// <summary>A room as MatchingVO reads it (BaseProxy.BuildMatchingVO).</summary>
        JsonObject RaidRoomJson(RaidRoom room)
        {
            var owner = room.Owner.Player;
            var units = new JsonArray();
            foreach (var member in room.Members)
            {
                foreach (var unit in RaidMemberUnits(room, member))
                {
                    var copy = unit.DeepClone().AsObject();
                    copy["player_id"] = member.Player.Id;
                    units.Add(copy);
                }
            }
            return new JsonObject {
                ["id"] = room.Id,
                ["raid_code"] = room.RaidCode,
                ["difficulty"] = room.Difficulty,
                ["owner_id"] = owner.Id,
                ["owner_name"] = owner.Name,
                ["owner_setting_title_code"] = owner.GetInt("setting_title_code"),
                ["status"] = room.Status,
                ["member_count"] = room.Members.Count,
                ["max_member_num"] = RAID_MAX_MEMBER_NUM,
                ["min_member_num"] = RAID_MIN_MEMBER_NUM,
                ["left_sec"] = room.LeftSec,
                ["has_sword_unit"] = RaidHasSwordUnit(room),
                ["event"] = RaidInt(room.Raid, "kind") == RAID_KIND_EVENT,
                ["secret_key"] = room.SecretKey,
                ["required_rank"] = room.RequiredRank,
                ["players_json"] = new JsonArray(room.Members.Select(m => (JsonNode)PlayerBase(m.Player)).ToArray()),
                ["party_units_json"] = units,
            };
        }
    }
}
