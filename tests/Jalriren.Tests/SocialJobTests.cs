/*
 * Drives the guild, guild-hunt and chat flows end to end. Each test starts a StandInServer, opens
 * a Device as a player, sends it script lines ("call", "tap", "type", "wait"), and waits with
 * ShowWhen until the screen text holds the given strings. Results are checked on screen and on the
 * server, either directly through server.State or through Api, which logs in over HTTP and returns
 * the response body. Server state is edited before the Device is created (JoinGuild,
 * OpenHuntBoss), so the device starts from that state. Until retries taps on windows that ignore
 * input while they open.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The guild (alliance) and chat jobs, driven through the start against the stand-in server:
    /// player 101 has no guild, player 102 leads guild 1 (stubs/GameServer/data/players.json).
    /// </summary>
    public class SocialJobTests
    {
        /// <summary>
        /// Uuid of the owner of guild 1, used by both Device and Api; server-state reads for that
        /// player go through Device.OwnerPlayerId instead.
        /// </summary>
        const string OwnerUuid = "00000000-0000-4000-8000-000000000002";
        /// <summary>
        /// Full hierarchy path of the chat window's input field. Every chat test types into it
        /// before calling ChatWindow.OnClickSendButton.
        /// </summary>
        const string ChatInput = "App/SceneLoader/MainCanvas/MainOverlay/ChatWindow/Input";

        /// <summary>
        /// Reads a player's profile node from server state. JoinGuild writes through it before a
        /// device logs in, and tests read it afterwards to check what the server recorded.
        /// </summary>
        static JsonObject Profile(StandInServer server, int id)
        {
            return server.State.Players[id].Profile;
        }

        /// <summary>Player 101 as a member of guild 1 from the start.</summary>
        static void JoinGuild(StandInServer server)
        {
            // Runs before the Device is created, both here and in
            // AMemberSuppliesTheHuntUntilTheBossAppears, so player 101 is already in guild 1 when
            // it logs in.
            Profile(server, Device.KnownPlayerId)["guild_id"] = 1;
            Profile(server, Device.KnownPlayerId)["guild_name"] = "月影の社";
            Profile(server, Device.KnownPlayerId)["guild_role"] = 3;
        }

        /// <summary>Player 101, a member of guild 1, at the hunt's boss, which these units have fought.</summary>
        static Device OpenHuntBoss(StandInServer server, string fought)
        {
            JoinGuild(server);
            // The hunt lives in the owner's guild data, not player 101's. Hunt 1 is set to status
            // 2 with 600 enemy HP and no barrier. The fought text is spliced in raw as its units
            // array, so it must be valid JSON; "[]" means no unit has fought yet.
            server.State.Players[Device.OwnerPlayerId].Data["guild"]["huntings"] = JsonNode.Parse("{\"1\":{\"hunting_code\":1,\"hunting_group_code\":1," +
                "\"status\":2,\"item_num\":10,\"enemy_hp\":600,\"enemy_barrier_hp\":0,\"messages\":[],\"last_revived_at\":null," +
                "\"seen\":{\"1\":2},\"units\":" + fought + "}}");
            var device = new Device(server, Device.KnownPlayerUuid);
            device.EnterGarden();
            device.Send("call GardenSceneController.OnClickGuildButton");
            device.ShowWhen("HuntButton");
            device.Send("tap HuntButton");
            // Waiting for the enemy module, rather than the supply module that shows when no hunt
            // is set up, confirms that the boss is already out.
            device.ShowWhen("GuildHuntEnemyModule");
            return device;
        }

        [Fact]
        public void APlayerWithoutAGuildFindsOneAndJoinsIt()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Player 101 starts with no guild, so the guild button leads to the guild list,
                // whose first item is guild 1.
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickGuildButton");
                Assert.Contains("GuildListItem.OnClickDetailButton", device.ShowWhen("GuildListItem"));
                device.Send("call GuildListItem[0].OnClickDetailButton");
                device.ShowWhen("OtherGuildScreen", "月影の社");
                device.Send("call GuildScreen.OnClickJoinButton");
                device.ShowWhen("YesButton");
                // The first tap may land while the question window is still opening, so Until
                // keeps tapping until the join question leaves the screen.
                Until(device, "tap YesButton", "に参加します");

                var screen = device.ShowWhen("月影の社に参加しました", "MyGuildScreen");
                // Two members means the owner plus player 101. The profile check confirms the
                // server recorded the join, not only the screen.
                Assert.Contains("メンバー数：2／30", screen);
                Assert.Equal(1, (int)Profile(server, Device.KnownPlayerId)["guild_id"]);
            }
        }

        [Fact]
        public void APlayerFoundsAGuildWithAnIcon()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickGuildButton");
                    // With no guild, the guild button opens the search screen, whose create button
                    // leads to the creation form.
                    device.ShowWhen("SearchGuildScreen.OnClickCreateGuildButton");
                    device.Send("call SearchGuildScreen.OnClickCreateGuildButton");
                    device.ShowWhen("CreateGuildScreen.OnClikGuildIcon");
                    device.Send("call CreateGuildScreen.OnClikGuildIcon");
                    device.ShowWhen("GuildIconListItem");
                    // The first icon in the list is picked and confirmed before the name is typed;
                    // the server later reports it as the guild's icon_name.
                    device.Send("call GuildIconListItem[0].OnClick");
                    device.Send("call GuildIconSelectScreen.OnClickDecide");
                    device.ShowWhen("CreateGuildScreen.OnClickCreateGuildButton");
                    device.Send("type CreateGuildScreenPrefab(Clone)/InputField 桜花の会");
                    device.Send("call CreateGuildScreen.OnClickCreateGuildButton");

                    Assert.Contains("桜花の会を作成しました", device.ShowWhen("桜花の会を作成しました"));
                    Assert.Equal("桜花の会", (string)Profile(server, Device.KnownPlayerId)["guild_name"]);
                    // The new guild is read as guilds/2, the id after the existing guild 1.
                    Assert.Equal("texture2d/keyring_icon/kr_8001", (string)Api(server, Device.KnownPlayerUuid, "guilds/2")["icon_name"]);
                    // closing the confirmation opens the new guild's screen
                    Until(device, "tap CloseButton", "桜花の会を作成しました");
                    // A fresh guild has only its founder, so it shows one member of 30.
                    Assert.Contains("MemberCountText: メンバー数：1／30", device.ShowWhen("MyGuildScreen", "GuildNameHeaderText: 桜花の会"));
                    // No client exception may have been logged during the whole flow.
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void TheOwnerEditsTheBoardAndInvitesAPlayer()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, OwnerUuid))
            {
                device.EnterGarden();
                // the login's limited bonus screen opens first; a screen opened before it would close
                device.ShowWhen("LimitedLoginBonusScreen");
                device.Send("call GardenSceneController.OnClickGuildButton");
                device.ShowWhen("MyGuildScreen");
                // Typing into the board's input is all it takes: no send button is called before
                // the updated-board message shows.
                device.Send("type MessageInput 明日は休みです");
                Assert.Contains("伝言板を更新しました", device.ShowWhen("伝言板を更新しました"));
                Until(device, "tap CloseButton", "伝言板を更新しました");

                device.Send("call GuildScreen.OnClickSearchPlayerButton");
                device.ShowWhen("SearchPlayerScreen");
                // The name search finds player 101, whose row carries the InviteButton tapped
                // next.
                device.Send("type NameInputField はるか");
                device.Send("call SearchPlayerScreen.OnClickSearchButton");
                device.ShowWhen("InviteButton");
                device.Send("tap InviteButton");
                device.ShowWhen("YesButton");
                Until(device, "tap YesButton", "を同盟に招待しますか");
                device.ShowWhen("陰陽師はるかを同盟に招待しました");

                // Both results are read back through the API: the guild's message as the owner,
                // and the invitation list as the invited player 101, whose first entry must be
                // invitation 1.
                Assert.Equal("明日は休みです", (string)Api(server, OwnerUuid, "guilds/1")["message"]);
                Assert.Equal(1, (int)Api(server, Device.KnownPlayerUuid, "guilds/invitations")[0]["id"]);
            }
        }

        /// <summary>
        /// The owner sets the recruit board by its toggles (a tap turns one on and its row turns the
        /// others off), then dissolves the guild through two yes/no windows, the second of which is
        /// built before the first opens.
        /// </summary>
        [Fact]
        public void TheOwnerSetsTheBoardByItsTogglesThenDissolvesTheGuild()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, OwnerUuid))
            {
                device.EnterGarden();
                device.ShowWhen("LimitedLoginBonusScreen");
                device.Send("call GardenSceneController.OnClickGuildButton");
                device.ShowWhen("MyGuildScreen", "GuildScreen.OnClickStatusWindow");
                device.Send("call GuildScreen.OnClickStatusWindow");
                device.ShowWhen("GuildStatusWindow.OnClickDecideButton");
                // the window's rows of toggles: recruit target, active status, active time
                device.Send("tap Toggles2[0]");
                device.Send("tap Toggles0[1]");
                device.Send("tap Toggles1[2]");
                device.Send("call GuildStatusWindow.OnClickDecideButton");
                device.ShowWhen("募集板を更新しました。");
                var guild = Api(server, OwnerUuid, "guilds/1");
                // In the tap names, the bracket picks the row and the digit after Toggles picks
                // the value. Toggles2[0] sets row 0, the recruit target, to 2, so the three taps
                // give 2, 0 and 1.
                Assert.Equal(new[] { 2, 0, 1 }, new[] { (int)guild["recruit_target"], (int)guild["active_status"], (int)guild["active_time"] });
                Until(device, "tap CloseButton", "募集板を更新しました。");

                device.Send("call GuildScreen.OnClickDeactivateButton");
                device.ShowWhen("月影の社を解散します");
                // The two windows answer in turn: each Until waits for its own question to vanish
                // before the next window is awaited.
                Until(device, "tap YesButton", "月影の社を解散します");
                device.ShowWhen("本当によろしいですか");
                Until(device, "tap YesButton", "本当によろしいですか");

                Assert.Contains("月影の社を解散しました", device.ShowWhen("月影の社を解散しました"));
                // Dissolving the guild leaves the owner's profile at guild_id 0.
                Assert.Equal(0, (int)Profile(server, Device.OwnerPlayerId)["guild_id"]);
            }
        }

        [Fact]
        public void AMemberSuppliesTheHuntUntilTheBossAppears()
        {
            using (var server = StandInServer.Start(0))
            {
                // No hunt is set up here, so the hunt screen opens on the supply module.
                JoinGuild(server);
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickGuildButton");
                    device.ShowWhen("HuntButton");
                    device.Send("tap HuntButton");
                    Assert.Contains("残り10枚", device.ShowWhen("GuildHuntSupplyModule", "残り10枚"));
                    device.Send("call GuildHuntSupplyModule.OnCluckSupplyButton");

                    // Waiting for the boss's name shows that the supply made the boss appear; the
                    // same screen carries the delivery message.
                    var screen = device.ShowWhen("EnemyNameText: 大百足");
                    Assert.Contains("陰陽師はるかが兵糧を10個届けました", screen);
                    // The supply is recorded in server state: player 101's item 1301 holds 10
                    // afterwards.
                    Assert.Equal(10, (int)server.State.Players[Device.KnownPlayerId].Item(1301)["num"]);
                    // the boss's entrance plays to its end, and the boss's chip shows
                    Assert.Contains("EnemyPartsPrefab(Clone): [b_0001]", device.ShowWhen("EnemyPartsPrefab(Clone): [b_0001]"));
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void AMemberRevivesTheUnitsThatFoughtTheHunt()
        {
            using (var server = StandInServer.Start(0))
            {
                // player 101's unit 1 has fought the boss (the stand-in simulates no battle)
                using (var device = OpenHuntBoss(server, "[{\"id\":900,\"unit_id\":1,\"player_id\":101}]"))
                {
                    // The recover button opens the window whose UnitFaceIcon is tapped. After
                    // deciding, the hunt's units list on the server is empty, so the revived unit
                    // no longer counts as fought.
                    device.Send("call GuildHuntScreen.OnClickRecoverButton");
                    device.ShowWhen("SelectRecoverUnitWindow", "UnitFaceIcon");
                    device.Send("tap UnitFaceIcon");
                    device.Send("call SelectRecoverUnitWindow.OnClickDecideButton");

                    Assert.Contains("式姫を回復しました", device.ShowWhen("式姫を回復しました"));
                    Assert.Empty(Api(server, Device.KnownPlayerUuid, "huntings/1")["hunting"]["units"].AsArray());
                }
            }
        }

        [Fact]
        public void AMemberFightsTheBossWithTheHuntingParty()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = OpenHuntBoss(server, "[]"))
                {
                    // OpenHuntBoss got an empty array, so the hunt starts with no fought units and
                    // the first party goes out whole.
                    device.Send("call GuildHuntEnemyModule.OnClickBattleStart");
                    device.ShowWhen("PartySelectScreen", "PartyListItem.OnClickThis");
                    device.Send("call PartyListItem[0].OnClickThis");
                    device.Send("call PartySelectScreen.OnClickGoExpeditionButton");

                    var battle = device.ShowWhen("scene: SoloBattle", "CharaName: 椿", "FieldImage: [field_001]");
                    Assert.Contains("CharaName: 椿", battle);
                    Assert.Contains("FieldImage: [field_001]", battle); // the field of 荒れ寺, where the hunt appears
                    var fought = Api(server, Device.KnownPlayerUuid, "huntings/1")["hunting"]["units"].AsArray();
                    // Going out records every unit of that party on the hunt. The ids are sorted
                    // so the check does not depend on the server's order.
                    Assert.Equal(new[] { 1, 2, 3 }, fought.Select(u => (int)u["unit_id"]).OrderBy(id => id));

                    // the boss (600 HP left) falls: the hunt is done, and the group's reward is paid
                    Assert.Contains("RewardMoneyNum: 400", device.ShowWhen("AreaText: 大百足", "RewardMoneyNum"));
                    var hunting = Api(server, Device.KnownPlayerUuid, "huntings/1")["hunting"];
                    // The HP drops to 0, the status moves from the 2 set up in OpenHuntBoss to 3,
                    // and a defeat line is added to the hunt's messages.
                    Assert.Equal(0, (int)hunting["enemy_hp"]);
                    Assert.Equal(3, (int)hunting["status"]);
                    Assert.Contains(hunting["messages"].AsArray(), m => (string)m["content"] == "ボスを討伐しました");
                }
            }
        }

        /// <summary>The players wear no title (the shipped data): a chat line hides only the title's frame.</summary>
        [Fact]
        public void WorldChatSendsAndReceivesMessages()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call MainOverlayController.OnClickChatButton");
                    device.Send("type " + ChatInput + " こんにちは");
                    device.Send("call ChatWindow.OnClickSendButton");
                    device.ShowWhen("ContentText: こんにちは");
                    // another player's post comes in on /chat/world
                    Api(server, OwnerUuid, "messages", "{\"message\":{\"content\":\"よろしく\",\"kind\":1}}");

                    // The post made through the owner's login arrives with its sender's name on
                    // the line.
                    Assert.Contains("PlayerName: 式神使いあおい", device.ShowWhen("ContentText: よろしく"));
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void GuildChatListsTheMembersAndOpensAPersonalTalk()
        {
            using (var server = StandInServer.Start(0))
            {
                JoinGuild(server);
                // The world post exists before the device logs in, so the guild tab must keep it
                // out of view.
                Api(server, OwnerUuid, "messages", "{\"message\":{\"content\":\"よろしく\",\"kind\":1}}");
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call MainOverlayController.OnClickChatButton");
                    device.Send("call ChatWindow.OnClickGuildTab");
                    device.Send("type " + ChatInput + " 今夜集合");
                    device.Send("call ChatWindow.OnClickSendButton");
                    // the world tab's line stays in its hidden list
                    Assert.DoesNotContain("ContentText: よろしく", device.ShowWhen("ContentText: 今夜集合"));
                    device.Send("call ChatWindow.OnClickGuildMemberButton");
                    device.ShowWhen("OtherPlayerListItem");
                    // OnClickLastMessage on the first member row opens a personal talk, so the
                    // next send goes to that member rather than to the guild.
                    device.Send("call OtherPlayerListItem[0].OnClickLastMessage");
                    device.Send("type " + ChatInput + " はじめまして");
                    device.Send("call ChatWindow.OnClickSendButton");
                    Assert.Contains("ContentText: はじめまして", device.ShowWhen("ContentText: はじめまして"));

                    // Read as the owner with other_player_id 101, the personal list must hold
                    // exactly one message. Single throws if there are none or several, which shows
                    // the guild-tab post did not land there.
                    var personal = Api(server, OwnerUuid, "messages/personal_messages", "{\"other_player_id\":101}")["personal"].AsArray();
                    Assert.Equal("はじめまして", (string)personal.Single()["content"]);
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void AChatFaceOpensTheProfileAndItsGarden()
        {
            using (var server = StandInServer.Start(0))
            {
                // The owner's world post is made before the device logs in, so its line and face
                // icon are there when the chat opens.
                Api(server, OwnerUuid, "messages", "{\"message\":{\"content\":\"庭を見てね\",\"kind\":1}}");
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call MainOverlayController.OnClickChatButton");
                    device.ShowWhen("ContentText: 庭を見てね");
                    device.Send("call MessageListItem.OnClickFaceIcon");
                    device.ShowWhen("ChatProfileWindow");
                    device.Send("call ChatProfileWindow.OnClickGardenButton");
                    device.ShowWhen("YesButton");
                    Until(device, "tap YesButton", "の自宅を訪問しますか");

                    Assert.Contains("DisplayIdText: ID：100000002", device.ShowWhen("DisplayIdText: ID：100000002"));
                }
            }
        }

        [Fact]
        public void AStampGoesOutAsAChatMessage()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call MainOverlayController.OnClickChatButton");
                    device.ShowWhen("StampModule");
                    device.Send("call StampModule.OnClickOpenStampButton 1");
                    device.ShowWhen("StampIconPrefab(Clone)");
                    // Tapping a stamp icon sends it at once, with no OnClickSendButton; it then
                    // shows as a StampMessageListItem.
                    device.Send("tap StampIconPrefab(Clone)");
                    device.ShowWhen("StampMessageListItem");

                    // The world list, read as the owner, must hold only player 101's stamp
                    // message, which carries a stamp_name rather than text. Single fails if
                    // anything else was posted.
                    var world = Api(server, OwnerUuid, "messages")["world"].AsArray();
                    Assert.Equal("stamp_003", (string)world.Single()["stamp_name"]);
                }
            }
        }

        /// <summary>
        /// Sends line (a tap on a window that has just come up) until what it answers is gone from
        /// the screen: a window takes no taps while it opens.
        /// </summary>
        internal static void Until(Device device, string line, string gone)
        {
            // The check runs before each send, so nothing is sent if the text is already gone.
            // Otherwise each pass waits 0.5 s and sends the line, for at most 20 passes (about 10
            // s). If the text never leaves, Until returns quietly and the caller's next ShowWhen
            // or assert reports it. "scene:" is used only to read the current screen.
            for (int i = 0; i < 20 && device.ShowWhen("scene:").Contains(gone); i++) device.Send("wait 0.5\n" + line);
        }

        /// <summary>An API call as the player of uuid (a login, then the call); the body.</summary>
        internal static JsonNode Api(StandInServer server, string uuid, string path, string postBody = null)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                // Every call starts a new client and logs in again: it posts the uuid as JSON to
                // the login endpoint and reuses that session cookie for the one request.
                var login = client.PostAsync(server.BaseUrl + "/api/users/login.json",
                    new System.Net.Http.StringContent("{\"uuid\":\"" + uuid + "\"}")).Result;
                // HttpHeaders.GetValues throws if the login sent no Set-Cookie. Splitting at ';'
                // keeps only name=value and drops attributes such as the path.
                var cookie = login.Headers.GetValues("Set-Cookie").First().Split(';')[0];
                // A null postBody makes a GET; any body, even an empty string, makes a POST to
                // /api/{path}.json.
                var request = new System.Net.Http.HttpRequestMessage(postBody == null ? System.Net.Http.HttpMethod.Get : System.Net.Http.HttpMethod.Post,
                    server.BaseUrl + "/api/" + path + ".json");
                if (postBody != null) request.Content = new System.Net.Http.StringContent(postBody);
                request.Headers.Add("Cookie", cookie);
                // Blocking on Result keeps the test synchronous.
                var text = client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
                // Only response.body of the JSON reply is returned, so callers index straight into
                // the payload.
                return JsonNode.Parse(text)["response"]["body"];
            }
        }
    }
}
