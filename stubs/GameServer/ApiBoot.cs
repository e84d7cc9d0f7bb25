// Stand-in of the game's API server, the boot: access point, login (uuid, debug, hand-over code),
// game init, masters, player creation, and the player, units and inventory the boot loads
// (GameProxy, UserProxy, PlayerProxy, UnitProxy, InventoryProxy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        void AddBootRoutes()
        {
            // GameProxy.GetAccessPoint → AccessPointVO → ServerConfig.SetConfigFrom
            Get("access_points", Need.Nothing, r => {
                var body = Hosts();
                var accessPoint = S.Settings["access_point"].AsObject();
                body["status"] = accessPoint["status"].DeepClone();
                body["message"] = accessPoint["message"].DeepClone();
                return body;
            });

            // UserProxy.Login: the uuid's user (made on first sight), a new session; client_id only
            // once the user has a player, which is how the client tells a new player (App.GameInit).
            Post("users/login", Need.Nothing, r => {
                var uuid = Str(r.Body, "uuid");
                if (string.IsNullOrEmpty(uuid)) uuid = Guid.NewGuid().ToString();
                return Login(r, S.FindOrAddUser(uuid));
            });

            // UserProxy.DebugLogin {user_id:"n"}
            Post("users/debug_login", Need.Nothing, r => {
                var user = S.FindUser(Int(r.Body, "user_id"));
                if (user == null) throw new ApiException(STATUS_PLAYER_NOT_FOUND, "ユーザーが見つかりません。");
                return Login(r, user);
            });

            // UserProxy.GetTransferCode: a hand-over code and password for this account.
            Get("users/transfer_code", Need.Player, r => {
                r.User.TransferCode = GameState.NewToken(5);
                r.User.TransferPassword = new Random().Next(10000000, 100000000).ToString();
                return new JsonObject { ["code"] = r.User.TransferCode, ["pass"] = r.User.TransferPassword };
            });

            // UserProxy.Transfer {code, password, uuid}: the account moves to the new uuid.
            Post("users/transfer", Need.Nothing, r => {
                var code = Str(r.Body, "code");
                var password = Str(r.Body, "password");
                var uuid = Str(r.Body, "uuid");
                var user = S.Users.FirstOrDefault(u => u.TransferCode != null && u.TransferCode == code && u.TransferPassword == password);
                if (user == null) throw new ApiException(STATUS_PLAYER_ERROR, "引き継ぎコードまたはパスワードが違います。");
                if (string.IsNullOrEmpty(uuid)) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                S.Users.RemoveAll(u => u != user && u.Uuid == uuid && u.PlayerId == 0);
                user.Uuid = uuid;
                user.TransferCode = null;
                user.TransferPassword = null;
                return new JsonObject();
            });

            // SNS links: nobody signs in through them here, the calls only succeed.
            foreach (var sns in new[] { "twitter", "facebook", "psn" })
            {
                Post("users/" + sns + "_cooperation", Need.User, r => new JsonObject());
                Post("users/reset_" + sns + "_cooperation", Need.User, r => new JsonObject());
            }

            // GameProxy.Init: client_id and whether the player exists (title mode).
            Post("games/init", Need.Nothing, r => {
                var player = S.PlayerOf(r.User);
                return new JsonObject {
                    ["client_id"] = player == null ? "" : r.User.ClientId,
                    ["player_created"] = player != null,
                };
            });

            // GameProxy.LoadMasterWithIterator: game info at the root, every master list.
            Get("games/masters", Need.Nothing, r => S.Masters);

            // PlayerProxy.Create {name, os_type}
            Post("players", Need.User, r => {
                if (S.PlayerOf(r.User) != null) throw new ApiException(STATUS_PLAYER_ERROR, "プレイヤーは作成済みです。");
                var name = (Str(r.Body, "name") ?? "").Trim();
                if (name.Length == 0) throw new ApiException(STATUS_PLAYER_ERROR, "名前を入力してください。");
                var player = S.CreatePlayer(r.User, name, Int(r.Body, "os_type"));
                return new JsonObject { ["id"] = player.Id, ["name"] = player.Name };
            });

            // PlayerProxy.CheckPlayerCreated
            Get("players/check_player_created", Need.User, r => {
                var player = S.PlayerOf(r.User);
                return new JsonObject {
                    ["client_id"] = player == null ? "" : r.User.ClientId,
                    ["player_created"] = player != null,
                };
            });

            // PlayerProxy.LoadSelf → PlayerVO (+ parties, badge, configs, tutorials …)
            Get("players", Need.Player, r => SelfPlayer(r.Player));

            // UnitProxy.LoadSelfUnits [?ids[]=…]
            Get("units", Need.Player, r => {
                var ids = r.Context.Request.Query["ids[]"].Select(v => {
                    int id;
                    return int.TryParse(v, out id) ? id : -1;
                }).ToList();
                var units = r.Player.Units.Where(u => ids.Count == 0 || ids.Contains((int)u["id"]));
                return Array(units);
            });

            // InventoryProxy.LoadInventory
            Get("inventories", Need.Player, r => Array(r.Player.Items.Where(i => (int)i["num"] > 0)));
        }

        /// <summary>Where the client finds this server's parts (ServerConfig.SetConfig/SetConfigFrom).</summary>
        JsonObject Hosts()
        {
            var baseUrl = _server.BaseUrl;
            return new JsonObject {
                ["api_host"] = baseUrl,
                ["faye_url"] = "ws://" + _server.Host + Realtime.PATH,
                ["asset_bundle_server"] = baseUrl + Assets.PATH,
                ["site_host"] = baseUrl,
                ["site_text_book"] = baseUrl + "/textbook",
                ["assets_version"] = S.Settings["assets_version"].DeepClone(),
            };
        }

        /// <summary>Days away after which a login is a comeback (PlayerVO.comeback_campaign_status 1).</summary>
        const int COMEBACK_DAYS = 14;

        JsonObject Login(Request r, User user)
        {
            r.SetCookie = S.NewSession(user);
            var body = Hosts();
            body["uuid"] = user.Uuid;
            body["user_id"] = user.Id;
            body["authenticity_token"] = GameState.NewToken(16);
            body["time"] = Now();
            var player = S.PlayerOf(user);
            if (player != null)
            {
                body["client_id"] = user.ClientId;
                // The previous access is what the client reads as last_accessed_at (none for a new
                // player); after COMEBACK_DAYS away the player comes back to the comeback campaign.
                var last = player.Data["accessed_at"];
                player.Data["last_accessed_at"] = last == null ? null : last.DeepClone();
                player.Data["accessed_at"] = Now();
                player.SetInt("comeback_campaign_status", last != null && S.Now - DateTimeOffset.Parse((string)last) >= TimeSpan.FromDays(COMEBACK_DAYS) ? 1 : 0);
            }
            return body;
        }

        /// <summary>The fields a player's public card shows (PlayerVOBase).</summary>
        static JsonObject PlayerBase(Player player)
        {
            var body = new JsonObject();
            foreach (var key in new[] { "id", "display_id", "name", "rank", "guild_id", "guild_name", "favorite_appearance_code", "setting_title_code" })
            {
                if (player.Profile[key] != null) body[key] = player.Profile[key].DeepClone();
            }
            return body;
        }

        JsonObject SelfPlayer(Player player)
        {
            var body = player.Profile.DeepClone().AsObject();
            body["player_ch"] = player.PlayerCh;
            body["player_battle_ch"] = player.PlayerBattleCh;
            body["player_private_chat_ch"] = player.PlayerPrivateChatCh;
            body["last_accessed_at"] = player.Data["last_accessed_at"] == null ? Now() : player.Data["last_accessed_at"].DeepClone();

            var badge = player.Badge.DeepClone().AsObject();
            badge["home_present"] = player.Presents.Count;
            body["badge"] = badge;
            body["configs"] = player.Configs.DeepClone();
            body["unlocked_tutorials"] = player.UnlockedTutorials.DeepClone();
            body["avatars"] = player.Data["avatars"] == null ? new JsonArray() : player.Data["avatars"].DeepClone();
            body["all_parties"] = player.Data["parties"].DeepClone();
            body["regions"] = player.Data["regions"].DeepClone();
            body["areas"] = player.Data["areas"].DeepClone();
            body["key_rings"] = player.Data["key_rings"] == null ? new JsonArray() : player.Data["key_rings"].DeepClone();
            body["towers"] = player.Data["towers"] == null ? new JsonArray() : player.Data["towers"].DeepClone();
            body["gachas"] = player.Data["gachas"] == null ? new JsonArray() : player.Data["gachas"].DeepClone();
            body["events"] = player.Data["events"] == null ? new JsonArray() : player.Data["events"].DeepClone();
            body["sub_stories"] = player.Data["sub_stories"] == null ? new JsonArray() : player.Data["sub_stories"].DeepClone();
            body["emblems"] = player.Data["emblems"] == null ? new JsonArray() : player.Data["emblems"].DeepClone();
            body["blocked_players"] = player.Data["blocked_players"] == null ? new JsonArray() : player.Data["blocked_players"].DeepClone();
            body["next_challenge_quest"] = null;
            return body;
        }
    }
}
