// Stand-in of the game's API server, the social side: guilds (alliances) and their hunts, the chat
// member lists, login bonuses, bingos, the garden's next challenge, player exp and the new-year
// lottery (GuildProxy, HuntingProxy, BattleProxy.Hunt, MessageProxy, PlayerProxy, BingoProxy,
// EventProxy).
// Guilds start from the "guild" section of the player who leads one (players.json) and then live in
// memory; a member is a player whose profile carries the guild_id, with guild_role 1 owner, 2 admin,
// 3 member. Hunt pushes go out on the guild's Faye channel, /guilds/{id}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        const int GUILD_OWNER = 1;
        const int GUILD_ADMIN = 2;
        const int GUILD_MEMBER = 3;
        const int GUILD_POLICY_PRIVATE = 1;
        const int GUILD_MAX_MEMBERS = 30;

        /// <summary>The parties a hunt is fought with (PartyVO.KINDS.HUNTING).</summary>
        const int PARTY_KIND_HUNTING = 3;

        const int HUNTING_SUPPLYING = 1;
        const int HUNTING_HUNTING = 2;
        const int HUNTING_HUNTED = 3;

        /// <summary>The item that revives a hunt's units at once (HuntingMasterVO.RECOVER_ITEM_CODE).</summary>
        const int HUNTING_RECOVER_ITEM_CODE = 120;

        List<JsonObject> _guilds;

        /// <summary>Every guild made so far, the disbanded ones too (active false).</summary>
        List<JsonObject> Guilds
        {
            get
            {
                if (_guilds == null)
                {
                    _guilds = new List<JsonObject>();
                    foreach (var player in S.Players.Values.OrderBy(p => p.Id))
                    {
                        var guild = player.Data["guild"] as JsonObject;
                        if (guild != null) _guilds.Add(guild.DeepClone().AsObject());
                    }
                }
                return _guilds;
            }
        }

        void AddSocialRoutes()
        {
            // GuildProxy.CreateGuild {name, icon_name, policy}
            Post("guilds", Need.Player, r => {
                if (r.Player.GetInt("guild_id") != 0) throw new ApiException(STATUS_PLAYER_ERROR, "すでに他の同盟に所属しています。");
                var name = (Str(r.Body, "name") ?? "").Trim();
                if (name.Length == 0) throw new ApiException(STATUS_PLAYER_ERROR, "同盟名を入力してください。");
                if (Guilds.Any(g => (bool)g["active"] && (string)g["name"] == name)) throw new ApiException(STATUS_PLAYER_ERROR, "その同盟名はすでに使われています。");
                var id = Guilds.Count == 0 ? 1 : Guilds.Max(g => (int)g["id"]) + 1;
                var guild = new JsonObject {
                    ["id"] = id,
                    ["display_id"] = (200000000 + id).ToString(),
                    ["name"] = name,
                    ["policy"] = Int(r.Body, "policy"),
                    ["icon_name"] = Str(r.Body, "icon_name") ?? "",
                    ["max_member_count"] = GUILD_MAX_MEMBERS,
                    ["active"] = true,
                    ["creator_online_id"] = (string)r.Player.Profile["display_id"],
                    ["message"] = "",
                    ["message_update_by"] = "",
                    ["message_updated_at"] = null,
                    ["recruit_message"] = "",
                    ["recruit_message_updated_by"] = "",
                    ["recruit_message_updated_at"] = null,
                    ["recruit_target"] = 0,
                    ["active_status"] = 0,
                    ["active_time"] = 0,
                    ["invitations"] = new JsonArray(),
                };
                Guilds.Add(guild);
                JoinGuild(r.Player, guild, GUILD_OWNER);
                return GuildJson(guild);
            });

            Get("guilds/pick_random", Need.Player, r => {
                var random = new Random();
                var picked = Guilds.Where(g => (bool)g["active"] && (int)g["id"] != r.Player.GetInt("guild_id"))
                    .OrderBy(g => random.Next()).Take(10);
                return new JsonArray(picked.Select(g => (JsonNode)GuildJson(g)).ToArray());
            });

            // GuildProxy.SearchGuild ?name=&display_id= (the name comes URI-escaped)
            Get("guilds/search", Need.Player, r => {
                var name = Uri.UnescapeDataString(r.Query("name") ?? "").Trim();
                var displayId = (r.Query("display_id") ?? "").Trim();
                var found = Guilds.Where(g => (bool)g["active"]
                    && (name.Length == 0 || ((string)g["name"]).Contains(name))
                    && (displayId.Length == 0 || (string)g["display_id"] == displayId));
                return new JsonArray(found.Take(20).Select(g => (JsonNode)GuildJson(g)).ToArray());
            });

            Get("guilds/invitations", Need.Player, r => {
                var invited = Guilds.Where(g => (bool)g["active"] && Invitations(g).Any(i => (int)i["recipient_id"] == r.Player.Id));
                return new JsonArray(invited.Select(g => (JsonNode)GuildJson(g)).ToArray());
            });

            // GuildProxy.SearchPlayers ?player_name=&display_id=
            Get("guilds/search_players", Need.Player, r => {
                var name = Uri.UnescapeDataString(r.Query("player_name") ?? "").Trim();
                var displayId = (r.Query("display_id") ?? "").Trim();
                if (name.Length == 0 && displayId.Length == 0) return new JsonArray();
                var found = S.Players.Values.Where(p => p.Id != r.Player.Id
                    && (name.Length == 0 || p.Name.Contains(name))
                    && (displayId.Length == 0 || (string)p.Profile["display_id"] == displayId));
                return new JsonArray(found.Take(20).Select(p => (JsonNode)PlayerBase(p)).ToArray());
            });

            Get("guilds/{id}", Need.Player, r => GuildJson(FindGuild(r.Arg("id"))));

            Post("guilds/{id}/invite", Need.Player, r => {
                var guild = AdminGuild(r);
                Player recipient;
                if (!S.Players.TryGetValue(Int(r.Body, "recipient_id"), out recipient)) throw new ApiException(STATUS_PLAYER_NOT_FOUND, "プレイヤーが見つかりません。");
                if (recipient.GetInt("guild_id") == (int)guild["id"]) throw new ApiException(STATUS_PLAYER_ERROR, "すでに同盟のメンバーです。");
                if (!Invitations(guild).Any(i => (int)i["recipient_id"] == recipient.Id))
                {
                    guild["invitations"].AsArray().Add(new JsonObject {
                        ["guild_id"] = (int)guild["id"],
                        ["recipient_id"] = recipient.Id,
                        ["sender_id"] = r.Player.Id,
                    });
                }
                recipient.Badge["home_guild_invitation"] = true;
                _server.Realtime.Publish(recipient.PlayerCh, new JsonObject {
                    ["command"] = "update_badge",
                    ["info"] = new JsonObject { ["home_guild_invitation"] = true },
                });
                return GuildJson(guild);
            });

            Post("guilds/{id}/join", Need.Player, r => {
                var guild = FindGuild(r.Arg("id"));
                if (!(bool)guild["active"]) throw new ApiException(STATUS_PLAYER_ERROR, "すでに解散済みの同盟です。");
                if (r.Player.GetInt("guild_id") != 0) throw new ApiException(STATUS_PLAYER_ERROR, "すでに他の同盟に所属しています。");
                if ((int)guild["policy"] == GUILD_POLICY_PRIVATE && !Invitations(guild).Any(i => (int)i["recipient_id"] == r.Player.Id))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "非公開の同盟です。");
                }
                if (Members(guild).Count >= (int)guild["max_member_count"]) throw new ApiException(STATUS_PLAYER_ERROR, "同盟の最大人数に達しています。");
                JoinGuild(r.Player, guild, GUILD_MEMBER);
                return GuildJson(guild);
            });

            Post("guilds/{id}/authorize", Need.Player, r => {
                var guild = AdminGuild(r);
                var member = Members(guild).FirstOrDefault(p => p.Id == Int(r.Body, "player_id"));
                if (member == null) throw new ApiException(STATUS_PLAYER_ERROR, "同盟のメンバーではありません。");
                if (member.GetInt("guild_role") == GUILD_MEMBER) member.SetInt("guild_role", GUILD_ADMIN);
                return GuildJson(guild);
            });

            Post("guilds/{id}/kick", Need.Player, r => {
                var guild = AdminGuild(r);
                var member = Members(guild).FirstOrDefault(p => p.Id == Int(r.Body, "player_id"));
                if (member == null) throw new ApiException(STATUS_PLAYER_ERROR, "同盟のメンバーではありません。");
                if (member.GetInt("guild_role") == GUILD_OWNER || member.Id == r.Player.Id) throw new ApiException(STATUS_PLAYER_ERROR, "この同盟員は退会させられません。");
                LeaveGuild(member);
                return GuildJson(guild);
            });

            Post("guilds/{id}/deactivate", Need.Player, r => {
                var guild = MyGuild(r);
                if (r.Player.GetInt("guild_role") != GUILD_OWNER) throw new ApiException(STATUS_PLAYER_ERROR, "同盟主だけが解散できます。");
                foreach (var member in Members(guild)) LeaveGuild(member);
                guild["active"] = false;
                guild["invitations"] = new JsonArray();
                return new JsonObject();
            });

            Post("guilds/{id}/quit", Need.Player, r => {
                MyGuild(r);
                if (r.Player.GetInt("guild_role") == GUILD_OWNER) throw new ApiException(STATUS_PLAYER_ERROR, "同盟主は脱退できません。");
                LeaveGuild(r.Player);
                return new JsonObject();
            });

            Post("guilds/{id}/message", Need.Player, r => {
                var guild = MyGuild(r);
                guild["message"] = Str(r.Body, "message") ?? "";
                guild["message_update_by"] = r.Player.Name;
                guild["message_updated_at"] = Now();
                return new JsonObject();
            });

            Post("guilds/{id}/recruit_message", Need.Player, r => {
                var guild = AdminGuild(r);
                guild["recruit_message"] = Str(r.Body, "recruit_message") ?? "";
                guild["recruit_message_updated_by"] = r.Player.Name;
                guild["recruit_message_updated_at"] = Now();
                return new JsonObject();
            });

            Post("guilds/{id}/policy", Need.Player, r => {
                var guild = AdminGuild(r);
                var policy = Int(r.Body, "policy");
                if (policy != 0 && policy != GUILD_POLICY_PRIVATE) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                guild["policy"] = policy;
                return new JsonObject();
            });

            Post("guilds/{id}/icon", Need.Player, r => {
                var guild = AdminGuild(r);
                guild["icon_name"] = Str(r.Body, "icon_name") ?? "";
                return new JsonObject();
            });

            Post("guilds/{id}/recruit_status", Need.Player, r => {
                var guild = AdminGuild(r);
                guild["recruit_target"] = Int(r.Body, "recruit_target");
                guild["active_status"] = Int(r.Body, "active_status");
                guild["active_time"] = Int(r.Body, "active_time");
                return new JsonObject();
            });

            // HuntingProxy.Load: the guild's hunt of the group, and the status it moved to since
            // this player last looked (the screen plays the boss's appearance or the defeat).
            Get("huntings/{group}", Need.Player, r => {
                var guild = MyGuild(r);
                var hunting = Hunting(guild, r.Arg("group"));
                var seen = hunting["seen"].AsObject();
                var key = r.Player.Id.ToString();
                var status = (int)hunting["status"];
                var lastSeen = seen[key] == null ? HUNTING_SUPPLYING : (int)seen[key];
                seen[key] = status;
                return new JsonObject {
                    ["hunting"] = HuntingJson(hunting),
                    ["next_status"] = status != lastSeen ? status : 0,
                    ["last_revived_at"] = hunting["last_revived_at"]?.DeepClone(),
                    ["next_huntable_at"] = null,
                };
            });

            // HuntingProxy.Supply {amount, hunting_code}: the required item goes to the hunt; once
            // enough is in, the boss appears.
            Post("huntings/supply", Need.Player, r => {
                var guild = MyGuild(r);
                var master = S.MasterRow("hunting_masters", Int(r.Body, "hunting_code"));
                if (master == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しない同盟戦です。");
                var hunting = Hunting(guild, (int)master["group_code"]);
                if ((int)hunting["hunting_code"] != (int)master["code"] || (int)hunting["status"] != HUNTING_SUPPLYING)
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "支援は締め切られました。");
                }
                var amount = Int(r.Body, "amount");
                var required = (int)master["required_item_num"];
                amount = Math.Min(amount, required - (int)hunting["item_num"]);
                var item = r.Player.Item((int)master["required_item_code"]);
                if (amount <= 0 || item == null || (int)item["num"] < amount) throw new ApiException(STATUS_PLAYER_ERROR, "アイテムが足りません。");
                item["num"] = (int)item["num"] - amount;
                hunting["item_num"] = (int)hunting["item_num"] + amount;

                var groupCode = (int)hunting["hunting_group_code"];
                var channel = "/guilds/" + (int)guild["id"];
                _server.Realtime.Publish(channel, new JsonObject {
                    ["command_type"] = "update_hunging_item",
                    ["hunting_group_code"] = groupCode,
                    ["operator_id"] = r.Player.Id,
                    ["item_num"] = (int)hunting["item_num"],
                });
                var itemName = (string)S.MasterRow("item_masters", (int)master["required_item_code"])["name"];
                AddHuntingMessage(guild, hunting, r.Player.Name + "が" + itemName + "を" + amount + "個届けました");
                if ((int)hunting["item_num"] >= required) SetHuntingStatus(guild, hunting, HUNTING_HUNTING, "ボスが現れました", r.Player);
                return HuntingJson(hunting);
            });

            // HuntingProxy.RecoverUnit / RecoverUnitWithItem {hunting_unit_ids[, item_code]}: the
            // units that fought come back; without an item only once the revive time has passed.
            Post("huntings/revive_units", Need.Player, r => {
                var guild = MyGuild(r);
                var ids = (r.Body["hunting_unit_ids"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                var maxCount = S.Masters["max_revivable_hunting_unit_count"] == null ? 0 : (int)S.Masters["max_revivable_hunting_unit_count"];
                if (ids.Count == 0 || ids.Count > maxCount) throw new ApiException(STATUS_PLAYER_ERROR, "復活できる数を超えています。");
                var huntings = guild["huntings"] as JsonObject ?? new JsonObject();
                var hunting = huntings.Select(h => h.Value.AsObject())
                    .FirstOrDefault(h => h["units"].AsArray().Any(u => ids.Contains((int)u["id"]) && (int)u["player_id"] == r.Player.Id));
                if (hunting == null) throw new ApiException(STATUS_PLAYER_ERROR, "復活できる式姫がいません。");
                var itemCode = Int(r.Body, "item_code");
                if (itemCode != 0)
                {
                    var item = r.Player.Item(itemCode);
                    if (itemCode != HUNTING_RECOVER_ITEM_CODE || item == null || (int)item["num"] < 1) throw new ApiException(STATUS_PLAYER_ERROR, "アイテムが足りません。");
                    item["num"] = (int)item["num"] - 1;
                }
                else
                {
                    // The client counts need_hours_to_revive_hunting_unit in seconds; so does this.
                    var wait = S.Masters["need_hours_to_revive_hunting_unit"] == null ? 0 : (int)S.Masters["need_hours_to_revive_hunting_unit"];
                    var last = hunting["last_revived_at"] == null ? DateTimeOffset.MinValue : DateTimeOffset.Parse((string)hunting["last_revived_at"]);
                    if (last != DateTimeOffset.MinValue && DateTimeOffset.Now < last.AddSeconds(wait)) throw new ApiException(STATUS_PLAYER_ERROR, "まだ復活できません。");
                    hunting["last_revived_at"] = Now();
                }
                var units = hunting["units"].AsArray();
                foreach (var unit in units.Where(u => ids.Contains((int)u["id"]) && (int)u["player_id"] == r.Player.Id).ToList())
                {
                    units.Remove(unit);
                }
                return new JsonObject();
            });

            // BattleProxy.Hunt {party_indexes, hunting_code}: a fight with the boss, as a solo
            // battle of the hunt's enemy group (BattleSim) with the HP the boss has left, and the
            // group's reward; the units that go stay used until revived.
            Post("huntings/hunt", Need.Player, r => {
                var guild = MyGuild(r);
                var master = S.MasterRow("hunting_masters", Int(r.Body, "hunting_code"));
                if (master == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しない同盟戦です。");
                var hunting = Hunting(guild, (int)master["group_code"]);
                if ((int)hunting["hunting_code"] != (int)master["code"] || (int)hunting["status"] != HUNTING_HUNTING)
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "現在ボスは出現していません。");
                }
                var indexes = (r.Body["party_indexes"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList();
                var unitIds = r.Player.Parties.Where(p => (int)p["kind"] == PARTY_KIND_HUNTING && indexes.Contains((int)p["index"]))
                    .SelectMany(p => p["party_units"].AsArray().Select(s => (int)s["unit_id"])).Where(id => id != 0).Distinct().ToList();
                if (unitIds.Count == 0) throw new ApiException(STATUS_PLAYER_ERROR, "パーティを選んでください。");
                var used = hunting["units"].AsArray();
                if (used.Any(u => unitIds.Contains((int)u["unit_id"]))) throw new ApiException(STATUS_PLAYER_ERROR, "出撃済みの式姫がいます。");
                foreach (var unitId in unitIds)
                {
                    used.Add(new JsonObject { ["id"] = S.NewItemId(), ["unit_id"] = unitId, ["player_id"] = r.Player.Id });
                }
                AddHuntingMessage(guild, hunting, r.Player.Name + "が出撃しました");

                var groupCode = (int)master["enemy_group_code"];
                // The field is that of the first area where the hunt appears.
                var area = S.MasterRow("area_masters", master["area_codes"].AsArray().Select(n => (int)n).FirstOrDefault());
                var reward = AreaReward(new List<int> { groupCode });
                var battleId = S.NewBattleId();
                r.Player.Data["entered"] = new JsonObject {
                    ["party_kind"] = PARTY_KIND_HUNTING,
                    ["party_indexes"] = new JsonArray(indexes.Select(i => (JsonNode)i).ToArray()),
                };
                r.Player.Data["battle"] = new JsonObject {
                    ["id"] = battleId,
                    ["hunting_code"] = (int)master["code"],
                    ["mode"] = BATTLE_MODE_BEFORE_START,
                    ["enemy_group_codes"] = new JsonArray(groupCode),
                    ["enemy_hp"] = (int)hunting["enemy_hp"],
                    ["reward"] = reward.DeepClone(),
                };
                return new JsonObject {
                    ["reward"] = reward,
                    ["battle"] = new JsonObject {
                        ["battle"] = new JsonObject {
                            ["id"] = battleId,
                            ["owner_id"] = r.Player.Id,
                            ["status"] = 0,
                            ["kind"] = 0,
                            ["solo"] = true,
                            ["join_permission"] = 0,
                            ["area_code"] = 0,
                            ["image_name"] = area == null || area["image_name"] == null ? "" : area["image_name"].DeepClone(),
                            ["limit_time"] = 0,
                            ["enemy_group_codes"] = new JsonArray(groupCode),
                        },
                        ["mode"] = BATTLE_MODE_BEFORE_START,
                        ["other_parties"] = new JsonArray(),
                        ["raid_flag"] = false,
                        ["matching"] = null,
                    },
                };
            });
            // BingoProxy.LoadBingos / LoadRewards [?bingo_code=]: the running bingos with their
            // cells; the rewards of the lines the card has completed go to the present box once, on
            // the load of that card (the first card when none is named), and its completed cells
            // count as seen after it.
            Get("bingos", Need.Player, r => {
                var now = DateTimeOffset.Now;
                var masters = S.MasterList("bingo_masters").Select(n => n.AsObject()).Where(m => InPeriod(m, now)).OrderBy(m => (int)m["code"]).ToList();
                var bingos = masters.Select(m => Bingo(r.Player, m)).ToList();
                int code;
                var target = int.TryParse(r.Query("bingo_code"), out code) ? bingos.FirstOrDefault(b => (int)b["bingo_code"] == code) : bingos.FirstOrDefault();
                var body = new JsonObject { ["bingos"] = new JsonArray(bingos.Select(b => (JsonNode)b.DeepClone()).ToArray()) };
                body["reward_items"] = target == null ? new JsonArray() : ReceiveBingoRewards(r.Player, target, masters.First(m => (int)m["code"] == (int)target["bingo_code"]));
                body["next_bingo_badge"] = bingos.Any(b => b != target && BingoHasRewards(b));
                return body;
            });

            // EventProxy.LoadLottery / DecideLottery {team_kind, first_code, second_code, third_code}
            Get("lotteries", Need.Player, r => new JsonObject { ["lottery"] = r.Player.Data["lottery"]?.DeepClone() });
            Post("lotteries", Need.Player, r => {
                var picks = new[] { Int(r.Body, "first_code"), Int(r.Body, "second_code"), Int(r.Body, "third_code") };
                if (picks.Any(c => S.MasterRow("shikihime_masters", c) == null) || picks.Distinct().Count() != 3)
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "式姫を3人選んでください。");
                }
                r.Player.Data["lottery"] = new JsonObject {
                    ["team_kind"] = Int(r.Body, "team_kind"),
                    ["first_code"] = picks[0],
                    ["second_code"] = picks[1],
                    ["third_code"] = picks[2],
                };
                return new JsonObject();
            });
        }


        // ---- guilds

        static IEnumerable<JsonObject> Invitations(JsonObject guild)
        {
            return (guild["invitations"] as JsonArray ?? new JsonArray()).Select(n => n.AsObject());
        }

        List<Player> Members(JsonObject guild)
        {
            var id = (int)guild["id"];
            return S.Players.Values.Where(p => p.GetInt("guild_id") == id).OrderBy(p => p.GetInt("guild_role")).ThenBy(p => p.Id).ToList();
        }

        JsonObject FindGuild(int id)
        {
            var guild = Guilds.FirstOrDefault(g => (int)g["id"] == id);
            if (guild == null) throw new ApiException(STATUS_PLAYER_ERROR, "同盟が見つかりません。");
            return guild;
        }

        /// <summary>The player's own guild, the one the path names.</summary>
        JsonObject MyGuild(Request r)
        {
            var guildId = r.Player.GetInt("guild_id");
            if (guildId == 0 || (r.Args.ContainsKey("id") && r.Arg("id") != guildId)) throw new ApiException(STATUS_PLAYER_ERROR, "同盟に所属していません。");
            return FindGuild(guildId);
        }

        JsonObject AdminGuild(Request r)
        {
            var guild = MyGuild(r);
            if (r.Player.GetInt("guild_role") != GUILD_OWNER && r.Player.GetInt("guild_role") != GUILD_ADMIN)
            {
                throw new ApiException(STATUS_PLAYER_ERROR, "同盟の幹部ではありません。");
            }
            return guild;
        }

        static void JoinGuild(Player player, JsonObject guild, int role)
        {
            player.SetInt("guild_id", (int)guild["id"]);
            player.Profile["guild_name"] = (string)guild["name"];
            player.SetInt("guild_role", role);
            var invitations = guild["invitations"].AsArray();
            foreach (var invitation in invitations.Where(i => (int)i["recipient_id"] == player.Id).ToList()) invitations.Remove(invitation);
            player.Badge["home_guild_invitation"] = false;
        }

        static void LeaveGuild(Player player)
        {
            player.SetInt("guild_id", 0);
            player.Profile["guild_name"] = "";
            player.SetInt("guild_role", 0);
        }

        JsonObject GuildJson(JsonObject guild)
        {
            var body = new JsonObject();
            foreach (var pair in guild)
            {
                if (pair.Key != "huntings") body[pair.Key] = pair.Value?.DeepClone();
            }
            var members = (bool)guild["active"] ? Members(guild) : new List<Player>();
            body["member_count"] = members.Count;
            body["members"] = new JsonArray(members.Select(p => (JsonNode)new JsonObject {
                ["role"] = p.GetInt("guild_role"),
                ["player_info"] = PlayerBase(p),
            }).ToArray());
            return body;
        }

        /// <summary>A member's public card also names their guild; the list of the chat's guild members.</summary>
        JsonArray GuildChatMembers(Player player)
        {
            var guildId = player.GetInt("guild_id");
            if (guildId == 0) return new JsonArray();
            var members = S.Players.Values.Where(p => p.GetInt("guild_id") == guildId && p.Id != player.Id).OrderBy(p => p.Id);
            return new JsonArray(members.Select(p => (JsonNode)Conversation(p, S.Messages(m =>
                (int)m["kind"] == MESSAGE_GUILD && (int)m["guild_id"] == guildId && (int)m["player_id"] == p.Id, 1).LastOrDefault())).ToArray());
        }

        /// <summary>The players this player has talked with in private, the latest talk first.</summary>
        JsonArray PersonalChatMembers(Player player)
        {
            var me = player.Id;
            var talks = S.Messages(m => (int)m["kind"] == MESSAGE_PRIVATE && ((int)m["player_id"] == me || (int)m["receiver_id"] == me), int.MaxValue);
            var list = new JsonArray();
            foreach (var last in talks.AsEnumerable().Reverse()
                .GroupBy(m => (int)m["player_id"] == me ? (int)m["receiver_id"] : (int)m["player_id"]).Select(g => g.First()))
            {
                Player other;
                if (!S.Players.TryGetValue((int)last["player_id"] == me ? (int)last["receiver_id"] : (int)last["player_id"], out other)) continue;
                list.Add(Conversation(other, last));
            }
            return list;
        }

        static JsonObject Conversation(Player other, JsonObject last)
        {
            return new JsonObject {
                ["id"] = last == null ? 0 : (int)last["id"],
                ["content"] = last == null ? "" : (string)last["content"],
                ["is_stamp"] = last != null && last["stamp_name"] != null,
                ["time"] = last == null ? null : (string)last["time"],
                ["receive_player"] = PlayerBase(other),
            };
        }

        // ---- guild hunts

        /// <summary>
        /// The guild's hunt of a group: the group's running master, its supplies, its boss and the
        /// units that fought. Made on first sight.
        /// </summary>
        JsonObject Hunting(JsonObject guild, int groupCode)
        {
            var huntings = guild["huntings"] as JsonObject;
            if (huntings == null) guild["huntings"] = huntings = new JsonObject();
            var key = groupCode.ToString();
            var hunting = huntings[key] as JsonObject;
            if (hunting != null) return hunting;

            var now = DateTimeOffset.Now;
            var master = S.MasterList("hunting_masters").Select(n => n.AsObject())
                .Where(m => (int)m["group_code"] == groupCode && InPeriod(m, now))
                .OrderBy(m => (int)m["code"]).FirstOrDefault();
            if (master == null) throw new ApiException(STATUS_PLAYER_ERROR, "現在開催されている同盟戦はありません");
            var group = S.MasterRow("enemy_group_masters", (int)master["enemy_group_code"]);
            var enemyCode = group == null ? 0 : group["enemy_unit_codes"].AsArray().Select(n => (int)n).FirstOrDefault();
            var enemy = S.MasterRow("enemy_unit_masters", enemyCode);
            hunting = new JsonObject {
                ["hunting_code"] = (int)master["code"],
                ["hunting_group_code"] = groupCode,
                ["status"] = HUNTING_SUPPLYING,
                ["item_num"] = 0,
                ["enemy_hp"] = enemy == null || enemy["max_hp"] == null ? 0 : (int)enemy["max_hp"],
                ["enemy_barrier_hp"] = enemy == null || enemy["attribute_barrier_hp"] == null ? 0 : (int)enemy["attribute_barrier_hp"],
                ["messages"] = new JsonArray(),
                ["units"] = new JsonArray(),
                ["last_revived_at"] = null,
                ["seen"] = new JsonObject(),
            };
            huntings[key] = hunting;
            return hunting;
        }

        /// <summary>
        /// After a hunt's battle (battles/finish) the boss's HP goes down by the damage the player's
        /// units gave, told to the guild; at none the boss is hunted.
        /// </summary>
        void HuntAfterBattle(Player player, JsonObject started, BattleSim.Battle battle)
        {
            var master = S.MasterRow("hunting_masters", (int)started["hunting_code"]);
            var guild = Guilds.FirstOrDefault(g => (int)g["id"] == player.GetInt("guild_id"));
            if (master == null || guild == null || battle == null) return;
            var hunting = Hunting(guild, (int)master["group_code"]);
            if ((int)hunting["hunting_code"] != (int)master["code"] || (int)hunting["status"] != HUNTING_HUNTING) return;
            hunting["enemy_hp"] = Math.Max(0, (int)hunting["enemy_hp"] - battle.Give.Values.Sum());
            _server.Realtime.Publish("/guilds/" + (int)guild["id"], new JsonObject {
                ["command_type"] = "update_hunting_enemy",
                ["hunting_group_code"] = (int)hunting["hunting_group_code"],
                ["operator_id"] = player.Id,
                ["enemy_hp"] = (int)hunting["enemy_hp"],
                ["enemy_barrier_hp"] = (int)hunting["enemy_barrier_hp"],
            });
            if ((int)hunting["enemy_hp"] == 0) SetHuntingStatus(guild, hunting, HUNTING_HUNTED, "ボスを討伐しました", player);
        }

        /// <summary>The hunt moves on to status, with its message, told to the guild.</summary>
        void SetHuntingStatus(JsonObject guild, JsonObject hunting, int status, string message, Player by)
        {
            hunting["status"] = status;
            AddHuntingMessage(guild, hunting, message);
            _server.Realtime.Publish("/guilds/" + (int)guild["id"], new JsonObject {
                ["command_type"] = "update_hunging_status",
                ["hunting_group_code"] = (int)hunting["hunting_group_code"],
                ["operator_id"] = by.Id,
            });
        }

        /// <summary>The status of the player's guild's normal hunt, as the garden shows it (0: none).</summary>
        int HuntingStatus(Player player)
        {
            var guildId = player.GetInt("guild_id");
            if (guildId == 0) return 0;
            var guild = Guilds.FirstOrDefault(g => (int)g["id"] == guildId);
            var huntings = guild == null ? null : guild["huntings"] as JsonObject;
            var hunting = huntings == null ? null : huntings["1"] as JsonObject;
            return hunting == null ? 0 : (int)hunting["status"];
        }

        static JsonObject HuntingJson(JsonObject hunting)
        {
            var body = new JsonObject();
            foreach (var key in new[] { "hunting_code", "hunting_group_code", "status", "item_num", "enemy_hp", "enemy_barrier_hp", "messages", "units" })
            {
                body[key] = hunting[key]?.DeepClone();
            }
            return body;
        }

        void AddHuntingMessage(JsonObject guild, JsonObject hunting, string content)
        {
            var message = new JsonObject { ["content"] = content, ["published_at"] = Now() };
            var messages = hunting["messages"].AsArray();
            messages.Add(message);
            while (messages.Count > 30) messages.RemoveAt(0);
            var push = message.DeepClone().AsObject();
            push["command_type"] = "new_hunting_message";
            push["hunting_group_code"] = (int)hunting["hunting_group_code"];
            _server.Realtime.Publish("/guilds/" + (int)guild["id"], push);
        }

        /// <summary>Whether a master row's beginning_at/end_at (either may be missing or null) hold now.</summary>
        static bool InPeriod(JsonObject row, DateTimeOffset now)
        {
            var beginning = row["beginning_at"] == null ? null : (string)row["beginning_at"];
            var end = row["end_at"] == null ? null : (string)row["end_at"];
            return (string.IsNullOrEmpty(beginning) || DateTimeOffset.Parse(beginning) <= now)
                && (string.IsNullOrEmpty(end) || now <= DateTimeOffset.Parse(end));
        }

        // ---- login bonuses

        /// <summary>
        /// The login bonuses due: with the first call after the day's reset hour (game info
        /// offset_hours_to_reset_login_bonus) since the player last received one, or since their
        /// previous access (a new player has none: at once), each running bonus pays its next day's item. The day the client reads
        /// is one past the days received: a seven-day bonus wraps (its 7th day comes as 1), a
        /// limited one stops at its last day.
        /// </summary>
        JsonArray LoginBonuses(Player player)
        {
            var now = S.Now;
            var offset = S.Masters["offset_hours_to_reset_login_bonus"] == null ? 0 : (int)S.Masters["offset_hours_to_reset_login_bonus"];
            var reset = new DateTimeOffset(now.Date, now.Offset).AddHours(offset);
            if (now < reset) reset = reset.AddDays(-1);
            var last = player.Data["login_bonus_received_at"] ?? player.Data["last_accessed_at"];
            if (last != null && DateTimeOffset.Parse((string)last) >= reset) return new JsonArray();

            var days = player.Data["login_bonus_days"] as JsonObject;
            if (days == null) player.Data["login_bonus_days"] = days = new JsonObject();
            var due = new JsonArray();
            foreach (var master in S.MasterList("login_bonus_masters").Select(n => n.AsObject()).Where(m => InPeriod(m, now)).OrderBy(m => (int)m["code"]))
            {
                var items = master["items"] as JsonArray ?? new JsonArray();
                if (items.Count == 0) continue;
                var key = ((int)master["code"]).ToString();
                var received = (days[key] == null ? 0 : (int)days[key]) + 1;
                var limited = !string.IsNullOrEmpty((string)master["image_name"]);
                if (limited && received > items.Count) continue;
                days[key] = received;
                var item = items[(received - 1) % items.Count].AsObject();
                AddItem(player, (int)item["item_code"], (int)item["amount"]);
                due.Add(new JsonObject {
                    ["login_bonus_code"] = (int)master["code"],
                    ["day"] = limited ? received + 1 : received % items.Count + 1,
                });
            }
            player.Data["login_bonus_received_at"] = Now();
            return due;
        }

        // ---- bingos

        static readonly string[] BINGO_LINES = { "left_column", "center_column", "right_column", "slash", "top_row", "center_row", "bottom_row", "backslash" };

        /// <summary>The cells (row, column) of each line, in BINGO_LINES order.</summary>
        static readonly int[][] BINGO_LINE_CELLS = {
            new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 }, new[] { 6, 4, 2 },
            new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }, new[] { 0, 4, 8 },
        };

        /// <summary>The player's card of a bingo (made blank on first sight), its lines' completion brought up to date.</summary>
        JsonObject Bingo(Player player, JsonObject master)
        {
            var bingos = player.Data["bingos"] as JsonArray;
            if (bingos == null) player.Data["bingos"] = bingos = new JsonArray();
            var code = (int)master["code"];
            var bingo = bingos.Select(n => n.AsObject()).FirstOrDefault(b => (int)b["bingo_code"] == code);
            if (bingo == null)
            {
                bingo = new JsonObject { ["bingo_code"] = code, ["cells"] = new JsonArray() };
                var index = 0;
                foreach (JsonObject cell in master["cells"].AsArray().Take(9))
                {
                    bingo["cells"].AsArray().Add(new JsonObject {
                        ["bingo_cell_code"] = (int)cell["code"], ["row"] = index / 3, ["column"] = index % 3,
                        ["count"] = 0, ["completed_at"] = null, ["seen_at"] = null,
                    });
                    index++;
                }
                bingos.Add(bingo);
            }
            var cells = bingo["cells"].AsArray().Select(n => n.AsObject()).OrderBy(c => (int)c["row"] * 3 + (int)c["column"]).ToList();
            for (int i = 0; i < BINGO_LINES.Length; i++)
            {
                var line = BINGO_LINES[i];
                if (bingo[line + "_completed_at"] == null) bingo[line + "_completed_at"] = null;
                if (bingo[line + "_reward_received_at"] == null) bingo[line + "_reward_received_at"] = null;
                if (bingo[line + "_completed_at"] == null && cells.Count == 9 && BINGO_LINE_CELLS[i].All(c => cells[c]["completed_at"] != null))
                {
                    bingo[line + "_completed_at"] = Now();
                }
            }
            if (bingo["completed_at"] == null) bingo["completed_at"] = cells.Count == 9 && cells.All(c => c["completed_at"] != null) ? Now() : null;
            if (bingo["reward_received_at"] == null) bingo["reward_received_at"] = null;
            return bingo;
        }

        static bool BingoHasRewards(JsonObject bingo)
        {
            return BINGO_LINES.Concat(new[] { "" }).Any(line => {
                var prefix = line.Length == 0 ? "" : line + "_";
                return bingo[prefix + "completed_at"] != null && bingo[prefix + "reward_received_at"] == null;
            });
        }

        JsonArray ReceiveBingoRewards(Player player, JsonObject bingo, JsonObject master)
        {
            var rewards = new JsonArray();
            foreach (var line in BINGO_LINES.Concat(new[] { "" }))
            {
                var prefix = line.Length == 0 ? "" : line + "_";
                if (bingo[prefix + "completed_at"] == null || bingo[prefix + "reward_received_at"] != null) continue;
                bingo[prefix + "reward_received_at"] = Now();
                var itemCode = master[prefix + "reward_item_code"] == null ? 0 : (int)master[prefix + "reward_item_code"];
                var amount = master[prefix + "reward_item_amount"] == null ? 0 : (int)master[prefix + "reward_item_amount"];
                if (itemCode == 0) continue;
                AddPresent(player, itemCode, amount, (string)master["title"]);
                rewards.Add(new JsonObject { ["item_code"] = itemCode, ["amount"] = amount, ["all_completed_reward"] = line.Length == 0 });
            }
            foreach (JsonObject cell in bingo["cells"].AsArray())
            {
                if (cell["completed_at"] != null && cell["seen_at"] == null) cell["seen_at"] = Now();
            }
            return rewards;
        }

        // ---- the next challenge

        /// <summary>
        /// The quest the garden suggests, of the player's open quests (the quest routes'): an
        /// achieved one first, else the first by the masters' position.
        /// </summary>
        JsonNode NextChallengeQuest(Player player)
        {
            var now = DateTimeOffset.Now;
            var next = OpenQuests(player)
                .Select(q => new { Quest = q, Master = S.MasterRow("quest_masters", (int)q["quest_code"]) })
                .Where(q => InPeriod(q.Master, now))
                .OrderBy(q => (int)q.Quest["status"] == QUEST_STATUS_ACHIEVED ? 0 : 1)
                .ThenBy(q => q.Master["position"] == null ? 0 : (int)q.Master["position"]).ThenBy(q => (int)q.Quest["id"])
                .Select(q => q.Quest).FirstOrDefault();
            return next == null ? null : next.DeepClone();
        }

        // ---- rank

        /// <summary>
        /// Player exp: rank_exp grows, and each next_rank_up_exp of current_rank_exp is a rank up
        /// (current_rank_exp starts again from what is left over).
        /// </summary>
        static void AddRankExp(Player player, int exp)
        {
            player.SetInt("rank_exp", player.GetInt("rank_exp") + exp);
            var current = player.GetInt("current_rank_exp") + exp;
            var next = Math.Max(1, player.GetInt("next_rank_up_exp"));
            while (current >= next)
            {
                current -= next;
                player.SetInt("rank", player.GetInt("rank") + 1);
            }
            player.SetInt("current_rank_exp", current);
        }
    }
}
