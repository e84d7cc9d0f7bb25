// Stand-in of the game's API server, the home: garden (load, save, AP, visits), login
// bonus, the game-start story, tutorials, presents, chat, and the player's own settings
// (GardenProxy, PlayerProxy, StoryProxy, TutorialProxy, PresentBoxProxy,
// MessageProxy, UnitProxy, PartyProxy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        /// <summary>
        /// GardenProxy.Save posts position_x 30 lower and position_z 30 higher than the client
        /// places them (the server's origin is 30 off); the garden is kept in the server's
        /// coordinates and answered in the client's, so a saved garden loads where it was placed.
        /// </summary>
        const int GARDEN_OFFSET = 30;

        const int ITEM_KIND_POWER = 3;
        const int ITEM_KIND_AP = 4;
        const int ITEM_KIND_PLAYER_EXP = 5;
        const int ITEM_KIND_MONEY = 6;
        const int ITEM_KIND_GARDEN_OBJECT = 7;

        void AddHomeRoutes()
        {
            // GardenProxy.Load
            Get("gardens", Need.Player, r => new JsonObject {
                ["ap"] = r.Player.Garden["ap"].DeepClone(),
                ["garden_objects"] = ClientGardenObjects(r.Player),
                ["next_challenge_quest"] = NextChallengeQuest(r.Player),
                ["hunting_status"] = HuntingStatus(r.Player),
            });

            // GardenProxy.Save {garden_objects:[{item_code, inversed, position_x, position_y, position_z}]}
            Post("gardens", Need.Player, r => {
                var posted = r.Body["garden_objects"] as JsonArray;
                if (posted == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var objects = new JsonArray();
                foreach (var node in posted)
                {
                    var obj = node as JsonObject;
                    if (obj == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                    var itemCode = Int(obj, "item_code");
                    var master = S.MasterRow("item_masters", itemCode);
                    if (master == null || (int)master["kind"] != ITEM_KIND_GARDEN_OBJECT)
                    {
                        throw new ApiException(STATUS_PLAYER_ERROR, "配置できないアイテムです。");
                    }
                    objects.Add(new JsonObject {
                        ["item_code"] = itemCode,
                        ["position_x"] = Int(obj, "position_x"),
                        ["position_y"] = Int(obj, "position_y"),
                        ["position_z"] = Int(obj, "position_z"),
                        ["inversed"] = Bool(obj, "inversed"),
                    });
                }
                r.Player.Garden["garden_objects"] = objects;
                return new JsonObject { ["garden_objects"] = ClientGardenObjects(r.Player) };
            });

            // GardenProxy.ReceiveGardenAp: the garden's AP goes to the player up to their max_ap;
            // what is over it is lost (the client tells of it when the player's AP did not rise).
            Post("gardens/receive_garden_ap", Need.Player, r => {
                var gardenAp = Math.Max(0, Math.Min((int)r.Player.Garden["ap"], r.Player.GetInt("max_ap") - r.Player.GetInt("ap")));
                r.Player.SetInt("ap", r.Player.GetInt("ap") + gardenAp);
                r.Player.Garden["ap"] = 0;
                return new JsonObject { ["ap"] = r.Player.GetInt("ap"), ["received_ap"] = gardenAp };
            });

            // GardenProxy.LoadOtherGardenInfo ?player_id=N (-1: someone else's, picked at random)
            Get("gardens/other_garden_info", Need.Player, r => {
                int playerId;
                if (!int.TryParse(r.Query("player_id"), out playerId)) playerId = -1;
                Player other;
                if (playerId == -1)
                {
                    var others = S.Players.Values.Where(p => p.Id != r.Player.Id && PublishesGarden(p)).ToList();
                    if (others.Count == 0) throw new ApiException(STATUS_PLAYER_ERROR, "訪問できる庭がありません。");
                    other = others[new Random().Next(others.Count)];
                }
                else if (!S.Players.TryGetValue(playerId, out other))
                {
                    throw new ApiException(STATUS_PLAYER_NOT_FOUND, "プレイヤーが見つかりません。");
                }
                else if (other.Id != r.Player.Id && !PublishesGarden(other))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "この庭は公開されていません。");
                }
                return new JsonObject {
                    ["player"] = PlayerBase(other),
                    ["units"] = Array(other.GardenUnits()),
                    ["garden_objects"] = ClientGardenObjects(other),
                };
            });

            // PlayerProxy.LoginBonus
            Get("players/login_bonus", Need.Player, r => LoginBonuses(r.Player));

            // StoryProxy.LoadGameStartStory
            Get("stories/game_start_story", Need.User, r => new JsonObject { ["story"] = S.Stories["game_start_story"].DeepClone() });

            // TutorialProxy.Show: the tutorial's steps; its reward comes once, the first time.
            Get("tutorials/{kind}", Need.Player, r => {
                var kind = r.Args["kind"];
                var tutorials = S.Stories["tutorials"].AsObject();
                var tutorial = tutorials[kind] as JsonObject;
                var firstTime = r.Player.UnlockedTutorials[kind] == null || !(bool)r.Player.UnlockedTutorials[kind];
                var body = new JsonObject {
                    ["tutorial_masters"] = tutorial == null || tutorial["tutorial_masters"] == null ? new JsonArray() : tutorial["tutorial_masters"].DeepClone(),
                    ["power"] = 0,
                    ["money"] = 0,
                    ["key_rings"] = new JsonArray(),
                    ["items"] = new JsonArray(),
                };
                if (firstTime && tutorial != null)
                {
                    var power = tutorial["power"] == null ? 0 : (int)tutorial["power"];
                    var money = tutorial["money"] == null ? 0 : (int)tutorial["money"];
                    r.Player.SetInt("point", r.Player.GetInt("point") + power);
                    r.Player.SetInt("money", r.Player.GetInt("money") + money);
                    body["power"] = power;
                    body["money"] = money;
                    var items = new JsonArray();
                    if (tutorial["items"] is JsonArray rewardItems)
                    {
                        foreach (JsonObject item in rewardItems)
                        {
                            var given = AddItem(r.Player, (int)item["item_code"], (int)item["num"]);
                            if (given != null) items.Add(new JsonObject { ["id"] = given["id"].DeepClone(), ["item_code"] = (int)item["item_code"], ["num"] = (int)item["num"] });
                        }
                    }
                    body["items"] = items;
                }
                r.Player.UnlockedTutorials[kind] = true;
                return body;
            });

            // PresentBoxProxy
            Get("present_boxes", Need.Player, r => Array(r.Player.Presents));
            Get("present_boxes/received_list", Need.Player, r => Array(r.Player.ReceivedPresents));
            Post("present_boxes/{id}/receive", Need.Player, r => {
                var id = r.Arg("id");
                var present = r.Player.Presents.Select(n => n.AsObject()).FirstOrDefault(p => (int)p["id"] == id);
                if (present == null) throw new ApiException(STATUS_PLAYER_ERROR, "プレゼントは受け取り済みです。");
                ReceivePresent(r.Player, present);
                return RankBody(r.Player);
            });
            Post("present_boxes/receive_all", Need.Player, r => {
                foreach (var present in r.Player.Presents.Select(n => n.AsObject()).ToList())
                {
                    ReceivePresent(r.Player, present);
                }
                var body = RankBody(r.Player);
                body["present_boxes"] = Array(r.Player.Presents);
                return body;
            });

            // MessageProxy: chat lists and posts; a post also goes out on the Faye channel.
            Get("messages", Need.Player, r => new JsonObject {
                ["world"] = Array(S.Messages(m => (int)m["kind"] == MESSAGE_WORLD)),
                ["question"] = Array(S.Messages(m => (int)m["kind"] == MESSAGE_QUESTION)),
                ["guild"] = Array(S.Messages(m => (int)m["kind"] == MESSAGE_GUILD && r.Player.GetInt("guild_id") != 0 && (int)m["guild_id"] == r.Player.GetInt("guild_id"))),
            });
            Post("messages", Need.Player, r => {
                var posted = r.Body["message"] as JsonObject;
                if (posted == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var message = PostMessage(r.Player, posted);
                return message.DeepClone();
            });
            Post("messages/personal_messages", Need.Player, r => {
                var other = Int(r.Body, "other_player_id");
                var me = r.Player.Id;
                return new JsonObject {
                    ["personal"] = Array(S.Messages(m => (int)m["kind"] == MESSAGE_PRIVATE &&
                        (((int)m["player_id"] == me && (int)m["receiver_id"] == other) || ((int)m["player_id"] == other && (int)m["receiver_id"] == me)))),
                };
            });
            Get("messages/guild_chat_member_list", Need.Player, r => GuildChatMembers(r.Player));
            Get("messages/personal_chat_member_list", Need.Player, r => PersonalChatMembers(r.Player));

            // PlayerProxy: name, settings, favourite shikihime; another player's card by display id.
            Post("players/update_name", Need.Player, r => {
                var name = (Str(r.Body, "name") ?? "").Trim();
                if (name.Length == 0) throw new ApiException(STATUS_PLAYER_ERROR, "名前を入力してください。");
                r.Player.Profile["name"] = name;
                return new JsonObject { ["name"] = name };
            });
            Post("players/update_config", Need.Player, r => {
                var config = r.Body["config"] as JsonObject ?? new JsonObject();
                var configs = r.Player.Configs;
                configs["se_volume"] = Int(config, "se", Int(configs, "se_volume"));
                configs["bgm_volume"] = Int(config, "bgm", Int(configs, "bgm_volume"));
                configs["main_volume"] = Int(config, "main", Int(configs, "main_volume"));
                configs["battle_effect_type"] = Int(config, "battle_effect_type", Int(configs, "battle_effect_type"));
                configs["publish_garden"] = Bool(config, "publish_garden", Bool(configs, "publish_garden", true));
                configs["garden_training_se"] = Bool(config, "garden_training_se", Bool(configs, "garden_training_se", true));
                return configs.DeepClone();
            });
            Post("players/update_chat_filter", Need.Player, r => {
                var configs = r.Player.Configs;
                foreach (var pair in new[] { "world", "field", "legion", "recruit", "group_chat0", "group_chat1", "group_chat2" })
                {
                    var key = "chat_filter_" + pair.Replace("group_chat", "group");
                    configs[key] = Bool(r.Body, pair, Bool(configs, key));
                }
                return configs.DeepClone();
            });
            Post("players/favorite_shikihime", Need.Player, r => {
                var code = Int(r.Body, "appearance_code");
                if (!r.Player.Units.Any(u => u["appearance_code"] != null && (int)u["appearance_code"] == code))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "所持していない式姫です。");
                }
                r.Player.SetInt("favorite_appearance_code", code);
                return new JsonObject();
            });
            Post("players/search_display_id", Need.Player, r => {
                var displayId = Str(r.Body, "display_id");
                var other = S.Players.Values.FirstOrDefault(p => (string)p.Profile["display_id"] == displayId);
                if (other == null) throw new ApiException(STATUS_PLAYER_NOT_FOUND, "プレイヤーが見つかりません。");
                var body = PlayerBase(other);
                var support = other.GardenUnits().FirstOrDefault();
                body["support_unit"] = support == null ? null : support.DeepClone();
                return body;
            });

            // UnitProxy.SetFavorite / SetUnFavorite
            Post("units/{id}/favorite", Need.Player, r => SetFavorite(r, true));
            Post("units/{id}/unfavorite", Need.Player, r => SetFavorite(r, false));

            // PartyProxy.UpdateParty {kind, index, unit_ids}
            Post("parties/{index}", Need.Player, r => {
                var index = r.Arg("index");
                var kind = Int(r.Body, "kind");
                var unitIds = r.Body["unit_ids"] as JsonArray;
                if (unitIds == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var slots = new JsonArray();
                var unitIndex = 0;
                foreach (var node in unitIds)
                {
                    var unitId = node == null ? 0 : (int)node;
                    if (unitId != 0 && r.Player.Unit(unitId) == null) throw new ApiException(STATUS_PLAYER_ERROR, "所持していないユニットです。");
                    slots.Add(new JsonObject { ["unit_id"] = unitId, ["unit_index"] = unitIndex++ });
                }
                var party = r.Player.Parties.FirstOrDefault(p => (int)p["kind"] == kind && (int)p["index"] == index);
                if (party == null)
                {
                    party = new JsonObject { ["index"] = index, ["kind"] = kind, ["party_units"] = new JsonArray() };
                    r.Player.Data["parties"].AsArray().Add(party);
                }
                // A unit is in one party of a kind: another party that held it takes in its place
                // a unit this party let go (as PartyEditScreen does), else the slot is emptied.
                var newIds = slots.Select(n => (int)n["unit_id"]).Where(id => id != 0).ToList();
                var dropped = party["party_units"].AsArray().Select(n => (int)n["unit_id"]).Where(id => id != 0 && !newIds.Contains(id)).ToList();
                foreach (var other in r.Player.Parties.Where(p => (int)p["kind"] == kind && p != party))
                {
                    foreach (JsonObject slot in other["party_units"].AsArray().Where(n => newIds.Contains((int)n["unit_id"])))
                    {
                        slot["unit_id"] = dropped.Count > 0 ? dropped[0] : 0;
                        if (dropped.Count > 0) dropped.RemoveAt(0);
                    }
                }
                party["party_units"] = slots;
                return party.DeepClone();
            });
        }

        /// <summary>Chat kinds as ChatWindow posts them (its MODE) and reads them back as message_type.</summary>
        const int MESSAGE_WORLD = 1;
        const int MESSAGE_GUILD = 2;
        const int MESSAGE_PRIVATE = 3;
        const int MESSAGE_QUESTION = 4;

        static bool PublishesGarden(Player player)
        {
            return Bool(player.Configs, "publish_garden", true);
        }

        static JsonArray ClientGardenObjects(Player player)
        {
            var objects = new JsonArray();
            foreach (JsonObject stored in player.Garden["garden_objects"].AsArray())
            {
                var obj = stored.DeepClone().AsObject();
                obj["position_x"] = (int)stored["position_x"] + GARDEN_OFFSET;
                obj["position_z"] = (int)stored["position_z"] - GARDEN_OFFSET;
                objects.Add(obj);
            }
            return objects;
        }

        JsonNode SetFavorite(Request r, bool favorited)
        {
            var unit = r.Player.Unit(r.Arg("id"));
            if (unit == null) throw new ApiException(STATUS_PLAYER_ERROR, "所持していないユニットです。");
            unit["favorited"] = favorited;
            return new JsonObject();
        }

        /// <summary>
        /// Adds num of an item: money, power, AP and player exp go to the player's totals, anything else to the
        /// inventory. Returns the inventory row, or null for a total.
        /// </summary>
        JsonObject AddItem(Player player, int itemCode, int num)
        {
            var master = S.MasterRow("item_masters", itemCode);
            if (master == null) throw new ApiException(STATUS_PLAYER_ERROR, "存在しないアイテムです。");
            switch ((int)master["kind"])
            {
                case ITEM_KIND_MONEY:
                    player.SetInt("money", player.GetInt("money") + num);
                    return null;
                case ITEM_KIND_POWER:
                    player.SetInt("point", player.GetInt("point") + num);
                    return null;
                case ITEM_KIND_AP:
                    player.SetInt("ap", player.GetInt("ap") + num);
                    return null;
                case ITEM_KIND_PLAYER_EXP:
                    AddRankExp(player, num);
                    return null;
            }
            var item = player.Item(itemCode);
            if (item == null)
            {
                item = new JsonObject { ["id"] = S.NewItemId(), ["item_code"] = itemCode, ["num"] = 0 };
                player.Data["items"].AsArray().Add(item);
            }
            item["num"] = (int)item["num"] + num;
            return item;
        }

        void ReceivePresent(Player player, JsonObject present)
        {
            AddItem(player, (int)present["attach_code"], present["attach_num"] == null ? 1 : (int)present["attach_num"]);
            player.Presents.Remove(present);
            present["received_at"] = Now();
            present["received_at_words"] = S.Now.ToString("yyyy/MM/dd HH:mm") + " 受け取り";
            player.ReceivedPresents.Add(present);
        }

        static JsonObject RankBody(Player player)
        {
            return new JsonObject {
                ["rank"] = player.GetInt("rank"),
                ["rank_exp"] = player.GetInt("rank_exp"),
                ["current_rank_exp"] = player.GetInt("current_rank_exp"),
                ["next_rank_up_exp"] = player.GetInt("next_rank_up_exp"),
            };
        }

        JsonObject PostMessage(Player player, JsonObject posted)
        {
            var kind = Int(posted, "kind", MESSAGE_WORLD);
            var content = Str(posted, "content") ?? "";
            var stamp = Str(posted, "stamp_name");
            if (content.Trim().Length == 0 && stamp == null) throw new ApiException(STATUS_PLAYER_ERROR, "メッセージを入力してください。");
            var message = new JsonObject {
                ["kind"] = kind,
                ["message_type"] = kind,
                ["content"] = content,
                ["player_id"] = player.Id,
                ["guild_id"] = Int(posted, "guild_id", player.GetInt("guild_id")),
                ["receiver_id"] = Int(posted, "receiver_id"),
                ["created_at"] = Now(),
                ["time"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm"),
                ["player"] = PlayerBase(player),
            };
            if (stamp != null) message["stamp_name"] = stamp;
            S.AddMessage(message);

            string channel = null;
            if (kind == MESSAGE_WORLD) channel = "/chat/world";
            else if (kind == MESSAGE_QUESTION) channel = "/chat/question";
            else if (kind == MESSAGE_GUILD) channel = "/chat/guild";
            else if (kind == MESSAGE_PRIVATE)
            {
                Player receiver;
                if (S.Players.TryGetValue((int)message["receiver_id"], out receiver)) channel = receiver.PlayerPrivateChatCh;
                // The sender's open talk shows their own line too.
                if (receiver != player) _server.Realtime.Publish(player.PlayerPrivateChatCh, message.DeepClone());
            }
            if (channel != null) _server.Realtime.Publish(channel, message.DeepClone());
            return message;
        }
    }
}
