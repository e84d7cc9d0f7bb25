using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The title's account jobs, the garden and its menus, the login bonuses, presents, profile and
    /// the pushes, driven through the start against the stand-in server.
    /// </summary>
    public class HomeJobTests
    {
        /// <summary>
        /// The second known player's uuid, the one whose id is Device.OwnerPlayerId; the API calls
        /// below use it to act as that player.
        /// </summary>
        const string OwnerUuid = "00000000-0000-4000-8000-000000000002";

        /// <summary>The title's tap, for a test that watches what the login brings.</summary>
        static void TapStart(Device device)
        {
            // The same first steps as Device.EnterGarden, but without waiting for the garden, so
            // the windows that open between the tap and the garden stay visible to the test.
            device.ShowWhen("scene: TapStart", "タップしてスタート");
            device.Send("call TapStartSceneController.OnClickTapStart");
        }

        static void Until(Device device, string line, string gone)
        {
            // Forwards to SocialJobTests.Until so the tests here can call it without a class
            // prefix.
            SocialJobTests.Until(device, line, gone);
        }

        /// <summary>
        /// With no uuid, the Device starts the game without the --uuid argument, so it opens with
        /// no account id and offers the login buttons.
        /// </summary>
        [Fact]
        public void ATwitterBackupLoginSignsNobodyIn()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, null))
            {
                TapStart(device);
                device.ShowWhen("TwitterLoginButton");
                device.Send("tap TwitterLoginButton");

                // ShowWhen waits for the short failure title, and the assert checks the fuller
                // message. If the title never shows, ShowWhen gives up after 120 shows and returns
                // the last screen, so the assert fails instead of hanging.
                Assert.Contains("Twitterでログインできませんでした。", device.ShowWhen("ログイン失敗"));
            }
        }

        [Fact]
        public void AHandOverCodeMovesTheAccountToANewDevice()
        {
            using (var server = StandInServer.Start(0))
            {
                // This is the server's live record for the known player. The code and password are
                // set before the device starts, so the values typed below match them.
                var user = server.State.Users.First(u => u.PlayerId == Device.KnownPlayerId);
                user.TransferCode = "a1b2c3";
                user.TransferPassword = "12345678";
                // A device with no uuid stands for the new phone that receives the account.
                using (var device = new Device(server, null))
                {
                    device.ShowWhen("scene: TapStart", "タップしてスタート");
                    device.Send("call TapStartSceneController.OnClickHangOverButton");
                    device.ShowWhen("HangOverCodeInputField");
                    device.Send("type HangOverCodeInputField a1b2c3");
                    device.Send("type HangOverPasswordInputField 12345678");
                    // The code field's name is passed as the text that should be gone, since that
                    // field closes once the hand-over goes through.
                    Until(device, "tap YesButton", "HangOverCodeInputField");
                    device.ShowWhen("機種変更が完了しました。");
                    Until(device, "tap CloseButton", "機種変更が完了しました。");

                    // The known player's name on a device that started with no uuid shows that the
                    // account itself was moved.
                    Assert.Contains("PlayerNameText: 陰陽師はるか", device.ShowWhen("scene: Garden", "PlayerNameText"));
                    // The hand-over gives the account a new uuid, so the stored Uuid no longer
                    // equals the one the known device used.
                    Assert.NotEqual(Device.KnownPlayerUuid, user.Uuid);
                }
            }
        }

        [Fact]
        public void EditingTheGardenPutsObjectsAwayAndSavesIt()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickStartGardenEditButton");
                // The first owned-object cell is tapped. Its confirmation offers to put away every
                // object of the same kind.
                device.Send("tap HaveBuildingScrollView/CellBase(Clone)[0]");
                device.ShowWhen("同じ置物を全てしまいます");
                Until(device, "tap YesButton", "同じ置物を全てしまいます");
                device.Send("call GardenSceneController.OnClickEndGardenEditButton");
                // The server is read only after the player name shows again, which means edit mode
                // has ended.
                device.ShowWhen("PlayerNameText");

                // These asserts rest on the seeded garden. Three objects are left and none has
                // code 7001, so the first cell was that object and every copy of it was put away.
                var placed = server.State.Players[Device.KnownPlayerId].Garden["garden_objects"].AsArray().Select(o => (int)o["item_code"]).ToList();
                Assert.Equal(3, placed.Count);
                Assert.DoesNotContain(7001, placed);
            }
        }

        /// <summary>
        /// The filter keeps the server's order of garden_objects. AsObject casts rather than
        /// copies, so these are the live nodes, and a later call sees later saves.
        /// </summary>
        static JsonObject[] FlowerBeds(StandInServer server)
        {
            return server.State.Players[Device.KnownPlayerId].Garden["garden_objects"].AsArray().Select(o => o.AsObject()).Where(o => (int)o["item_code"] == 7003).ToArray();
        }

        /// <summary>
        /// An owned 花畑 (one of two placed) is tapped from the edit window: it lands on the garden's
        /// floor under the finger and is saved. Then it is picked up by a held press and dragged
        /// 72 pixels down the screen, two tiles nearer the camera along both floor axes; it is saved
        /// there and shows again after a reload.
        /// </summary>
        [Fact]
        public void AGardenObjectIsPlacedMovedAndKeptAfterAReload()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickStartGardenEditButton");
                    // Only the lines carrying "NameText: " are kept. The test takes their order as
                    // the cell order, so a bed's index among them is the index of its cell.
                    var names = device.ShowWhen("NameText: 花畑").Split('\n').Where(l => l.Contains("NameText: ")).ToList();
                    // FindIndex gives -1 only if no 花畑 line appeared, which ShowWhen has already
                    // waited for.
                    device.Send("tap HaveBuildingScrollView/CellBase(Clone)[" + names.FindIndex(l => l.Contains("花畑")) + "]");
                    device.ShowWhen("BuildingButtonGroup/PutAway");
                    // Any screen carries a scene line, so ShowWhen here returns the very next
                    // screen. The assert checks that no placement-failure message is on it.
                    Assert.DoesNotContain("置物の設置に失敗しました", device.ShowWhen("scene:"));
                    device.Send("call GardenSceneController.OnClickEndGardenEditButton");
                    device.ShowWhen("PlayerNameText");
                    // Two beds on the server means the new one was saved next to the one already
                    // placed.
                    Assert.Equal(2, FlowerBeds(server).Length);

                    // The garden draws carpets first, the farther (greater z) first: the new bed is
                    // the second unless it landed behind the first.
                    var placed = FlowerBeds(server)[1];
                    // The new bed is appended, so index 1 is it. Its position is kept to check the
                    // move against.
                    int x = (int)placed["position_x"], z = (int)placed["position_z"];
                    // For example, with the old bed at z 40 and the new one at z 20, the new bed
                    // is nearer and is drawn second, so it is prefab [1]. If it landed at z 60, it
                    // would be [0].
                    var bed = "ContentSubGO/BuildingPrefab(Clone)[" + (z < (int)FlowerBeds(server)[0]["position_z"] ? 1 : 0) + "]";
                    device.Send("call GardenSceneController.OnClickStartGardenEditButton");
                    // The press is held before the drag, since a held press is what picks the
                    // object up.
                    device.Send("press " + bed);
                    // Both commands go in a single write. The wait lets the held press take effect
                    // before the drag, and the one reply line read back must be "ok".
                    Assert.Equal("ok", device.Send("wait 1\ndrag " + bed + " 0 -72"));
                    device.Send("release " + bed);
                    device.Send("call GardenSceneController.OnClickEndGardenEditButton");
                    device.ShowWhen("PlayerNameText");
                    // Two tiles along each floor axis come to 20 position units, so a tile is 10.
                    // A bed saved at x 30, z 50 must move to x 10, z 30.
                    Assert.Equal(new[] { x - 20, z - 20 }, new[] { (int)FlowerBeds(server)[1]["position_x"], (int)FlowerBeds(server)[1]["position_z"] });
                }
                // Each Device gets a fresh temporary data path, so this second start keeps nothing
                // local from the first. What it shows comes from the server alone.
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    int shown = 0;
                    // Splitting on the image name gives one piece more than it has matches: two
                    // beds give three pieces. Up to ten screens are read until both beds are
                    // drawn.
                    for (int i = 0; i < 10 && shown < 2; i++) shown = device.ShowWhen("scene: Garden").Split("Image: [go_1002201]").Length - 1;
                    Assert.Equal(2, shown);
                }
            }
        }

        [Fact]
        public void TappingTheGardenUnitsCollectsApAndShowsTheirWords()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                // Both values are read before the garden opens. The garden's own ap is the amount
                // the units hand over.
                int ap = player.GetInt("ap"), gardenAp = (int)player.Garden["ap"];
                device.EnterGarden();
                // Each of the three garden units is clicked by index.
                for (int i = 0; i < 3; i++) device.Send("call GardenUnit[" + i + "].OnClick");
                var screen = device.ShowWhen("スタミナを" + gardenAp + "くれました", "CommentText: ");

                Assert.Contains("スタミナを" + gardenAp + "くれました", screen);
                Assert.Contains("CommentText: ", screen);
                // The units add exactly the garden's ap to the player. With ap 20 and a garden ap
                // of 5, the player ends at 25.
                Assert.Equal(ap + gardenAp, player.GetInt("ap"));
            }
        }

        [Fact]
        public void ApCollectedAtTheMaximumIsLost()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                // Filling ap to the maximum before login makes whatever the units hand over
                // overflow.
                player.SetInt("ap", player.GetInt("max_ap"));
                device.EnterGarden();
                for (int i = 0; i < 3; i++) device.Send("call GardenUnit[" + i + "].OnClick");

                Assert.Contains("上限値なので受け取れませんでした", device.ShowWhen("上限値なので受け取れませんでした"));
                // Ap stays at the maximum while the garden's ap drops to 0, so the overflow is
                // lost rather than kept for later.
                Assert.Equal(player.GetInt("max_ap"), player.GetInt("ap"));
                Assert.Equal(0, (int)player.Garden["ap"]);
            }
        }

        [Fact]
        public void AVisitToAnotherGardenShowsItsOwner()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherGardenButton");

                // The visited garden is known by the owner's display id. Its player name is
                // checked on that same screen.
                var screen = device.ShowWhen("DisplayIdText: ID：100000002");
                Assert.Contains("PlayerNameText: 式神使いあおい", screen);
                device.Send("call GardenSceneController.OnClickReturnMyGardenButton");
                var me = server.State.Players[Device.KnownPlayerId];
                // Back home, the AP line shows the player's own current and maximum ap, joined by
                // a full-width slash.
                Assert.Contains("ApText: " + me.GetInt("ap") + "／" + me.GetInt("max_ap"), device.ShowWhen("ApText"));
            }
        }

        [Fact]
        public void TheNextChallengeBalloonPaysTheAchievedQuest()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                var ap = player.GetInt("ap");
                device.EnterGarden();
                // The call passes false as the button's argument.
                device.Send("call GardenSceneController.OnClickNextChallengeButton false");
                Assert.Contains("RewardNameText: 報酬: 行動力×10", device.ShowWhen("QuestTitleText: 「鎮守の森」を攻略する"));
                device.Send("call NextChallengeBalloon.OnClickReceiveButton");

                // The window shows the claimed quest's reward, the balloon the next quest, an area's.
                var screen = device.ShowWhen("RewardWindow", "QuestTitleText: 「里の入り口」を3回攻略する");
                Assert.Contains("NameText: 行動力", screen);
                // The claimed quest, code 2, now has status 3, and the reward of 10 AP reached the
                // server.
                Assert.Equal(3, (int)player.Data["quests"].AsArray().Single(q => (int)q["quest_code"] == 2)["status"]);
                Assert.Equal(ap + 10, player.GetInt("ap"));
                device.Send("call RewardWindow.OnClickCloseButton");
                // The balloon now holds the next quest, and its challenge button leads to the
                // world map at that quest's region.
                device.Send("call NextChallengeBalloon.OnClickChallengeButton");
                Assert.Contains("RegionNameText: はじまりの里", device.ShowWhen("scene: WorldMap", "RegionNameText"));
                // Exceptions waits a moment, so anything the last frames threw into the game's log
                // is counted too.
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void ScreenshotModeHidesTheMenusAndShowsThePlayerId()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.HideAllUI");
                var screen = device.ShowWhen("ScreenShotModeText");
                // In screenshot mode the known player's display id shows, and the AP line, like
                // the other menus, is hidden.
                Assert.Contains("ScreenShotModeText: ID：100000001", screen);
                Assert.DoesNotContain("ApText", screen);
            }
        }

        [Fact]
        public void TheNoticesOpenInTheWebView()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickNoticeButton");
                Assert.Contains("HeaderText: お知らせ一覧", device.ShowWhen("HeaderText"));
            }
        }

        [Fact]
        public void TheOtherMenuOpensTheHelpPages()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherButton");
                // The window is waited for by the text of its handler, which shows up once the
                // window is open.
                device.ShowWhen("OtherWindow.OnClickHelpButton");
                device.Send("call OtherWindow.OnClickHelpButton");
                Assert.Contains("HeaderText: ヘルプ", device.ShowWhen("HeaderText"));
            }
        }

        [Fact]
        public void SettingsChangeTheGardenPartyCount()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherButton");
                device.ShowWhen("OtherWindow.OnClickSoundButton");
                device.Send("call OtherWindow.OnClickSoundButton");
                // The setting starts at 5. One click on the left button lowers it to 4.
                device.ShowWhen("GardenPartyNumText: 5");
                device.Send("call SettingWindow.OnClickLeftButton");
                device.Send("call SettingWindow.OnClickWorldNewMessageIsDispButton");

                var screen = device.ShowWhen("GardenPartyNumText: 4");
                // The same screen also has to show the world-message toggle switched to hide.
                Assert.Contains("WorldNewMessageIsDispButtonText: 表示しない", screen);
            }
        }

        [Fact]
        public void TheGalleryEnlargesAStoryStill()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherButton");
                device.ShowWhen("OtherWindow.OnClickGalleryButton");
                device.Send("call OtherWindow.OnClickGalleryButton");
                // Both the list item and its still image must be shown before the item is clicked.
                device.ShowWhen("GalleryListItem", "[still_001]");
                device.Send("call GalleryListItem.OnClickGalleryListItem");
                Assert.Contains("ExpandStillImage: [still_001]", device.ShowWhen("ExpandStillImage"));
            }
        }

        [Fact]
        public void TheItemListShowsTheEnhancementItems()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherButton");
                device.ShowWhen("OtherWindow.OnClickItemButton");
                device.Send("call OtherWindow.OnClickItemButton");
                var screen = device.ShowWhen("QuentityText");
                Assert.Contains("NameText: 鍛錬の書", screen);
                // The seeded count of the enhancement item shows as ×3.
                Assert.Contains("QuentityText: ×3", screen);
            }
        }

        [Fact]
        public void ANewPlayersFirstLoginPaysTheLimitedAndDailyBonusesThenTheTutorial()
        {
            const string uuid = "00000000-0000-4000-8000-000000000099";
            using (var server = StandInServer.Start(0))
            {
                // A fresh user and player are made on the server before the device starts, so this
                // uuid logs in as an existing player on its first login.
                var player = server.State.CreatePlayer(server.State.FindOrAddUser(uuid), "はるか", 1);
                using (var device = new Device(server, uuid))
                {
                    TapStart(device);
                    // The limited bonus comes first and the daily one after it. Each result window
                    // is closed before the next is waited for.
                    Assert.Contains("TitleNameText: 期間限定ログインボーナス", device.ShowWhen("LoginBonusResultWindow", "期間限定ログインボーナス"));
                    Until(device, "call LoginBonusResultWindow.OnClickCloseButton", "TitleNameText: 期間限定ログインボーナス");
                    device.Send("call LimitedLoginBonusScreen.OnClickCloseButton");
                    device.ShowWhen("LoginBonusWindow", "TitleNameText: ログインボーナス");
                    Until(device, "call LoginBonusResultWindow.OnClickCloseButton", "TitleNameText: ログインボーナス");

                    var tutorial = device.ShowWhen("SerifText: ここがはるかさまの庭です。式姫たちがくつろいでいますね。");
                    Assert.Contains("SerifText: ここがはるかさまの庭です。式姫たちがくつろいでいますね。", tutorial);
                    // The keys name login_bonus_masters rows, as the three-week test seeds "2" and
                    // edits row 2. Each bonus stamped its first day, so both counts are 1.
                    Assert.Equal("{\"1\":1,\"2\":1}", player.Data["login_bonus_days"].ToJsonString());
                }
            }
        }

        [Fact]
        public void AThreeWeekLimitedBonusOpensOnThePageOfTheDayJustStamped()
        {
            using (var server = StandInServer.Start(0))
            {
                // The limited bonus runs three weeks, and the owner has had two of them: the login
                // stamps day 15, the first of the third page.
                var items = server.State.MasterRow("login_bonus_masters", 2)["items"].AsArray();
                for (int i = 0; i < 7; i++)
                {
                    // A JsonNode can have only one parent, so each of the first seven days is
                    // deep-cloned before it is added as a day of the third week.
                    var item = items[i].DeepClone().AsObject();
                    item["day"] = 15 + i;
                    items.Add(item);
                }
                // The owner has had 14 days, so this login stamps day 15.
                server.State.Players[Device.OwnerPlayerId].Data["login_bonus_days"] = new JsonObject { ["2"] = 14 };
                using (var device = new Device(server, OwnerUuid))
                {
                    TapStart(device);
                    var screen = device.ShowWhen("LimitedLoginBonusScreen", "日目");
                    var days = screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("DayText: ")).ToArray();
                    // The page opens on the third week. Its seven day labels run from 15 to 21, in
                    // order.
                    Assert.Equal(Enumerable.Range(15, 7).Select(day => "DayText: " + day + "日目").ToArray(), days);
                }
            }
        }

        [Fact]
        public void AReturningPlayerSeesTheComebackCampaign()
        {
            using (var server = StandInServer.Start(0))
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    TapStart(device);
                    // The known player's seeded state makes this login a comeback. The campaign
                    // screen shows with its close handler and its background image.
                    var screen = device.ShowWhen("ComebackCampaignScreen");
                    Assert.Contains("ComebackCampaignScreen.OnClickCloseButton", screen);
                    Assert.Contains("BgImage: [lb_comeback_001]", screen);
                    // Then the login bonuses due after the absence.
                    device.Send("call ComebackCampaignScreen.OnClickCloseButton");
                    Assert.Contains("TitleNameText: 期間限定ログインボーナス", device.ShowWhen("LoginBonusResultWindow", "期間限定ログインボーナス"));
                }
                // The next login is no comeback, and nothing is due until the next reset.
                Assert.Equal(0, (int)SocialJobTests.Api(server, Device.KnownPlayerUuid, "players")["comeback_campaign_status"]);
                Assert.Empty(SocialJobTests.Api(server, Device.KnownPlayerUuid, "players/login_bonus").AsArray());
            }
        }

        [Fact]
        public void ThePresentBoxReceivesOneThenTheRestAndKeepsAHistory()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                var ap = player.GetInt("ap");
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickPresentBoxButton");
                // Three presents wait, and a receive button must be shown before the first is
                // claimed.
                device.ShowWhen("PresentAllNum: 3", "PresentListItem.OnClickReceiveButton");
                device.Send("call PresentListItem[0].OnClickReceiveButton");
                Assert.Contains("GetNumText: 10", device.ShowWhen("PresentAllNum: 2", "RewardTitleText: 贈り物"));
                // The first present pays 10 AP. The box shows 2 left and the server's ap has risen
                // by 10.
                Assert.Equal(ap + 10, player.GetInt("ap"));
                device.Send("call RewardWindow.OnClickCloseButton");
                device.Send("call PresentBoxWindow.OnClickReceiveAllButton");

                Assert.Contains("下記の贈り物を一括で受け取りました", device.ShowWhen("RewardsWindow"));
                Assert.Empty(player.Presents);
                // Receiving all empties the server's present list and moves all three into the
                // received history.
                Assert.Equal(3, player.ReceivedPresents.Count);
                device.Send("call RewardsWindow.OnClickCloseButton");
                device.Send("call PresentBoxWindow.OnClickReceivePresentHistoryButton");
                // History dates use the server's clock, so the expected text is built from
                // State.Now.
                Assert.Contains("ReceivedTimeText: " + server.State.Now.ToString("yyyy/MM/dd"), device.ShowWhen("ReceivedTimeText"));

                // Opened again, the box's history is asked for in the background: the history
                // opened in the frame the box was made, before that reply, shows and then fills.
                Until(device, "call PresentBoxWindow.OnClickCloseButton", "PresentBoxWindow.");
                device.Send("call GardenSceneController.OnClickPresentBoxButton");
                var answer = "no active PresentBoxWindow";
                // The history button is pressed again and again until the new box exists. This
                // presses it in the first frame, before the history reply arrives, and gives up
                // after 1000 tries.
                for (int i = 0; i < 1000 && answer == "no active PresentBoxWindow"; i++) answer = device.Send("call PresentBoxWindow.OnClickReceivePresentHistoryButton");
                Assert.Equal("ok", answer);
                var history = device.ShowWhen("ReceivedTimeText");
                // Counting by split, the history must fill in with all three received presents
                // once the reply comes.
                Assert.Equal(3, history.Split("ReceivedTimeText: " + server.State.Now.ToString("yyyy/MM/dd")).Length - 1);
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void TheProfileRenamesThePlayer()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call MainOverlayController.OnClickProfileButton");
                device.ShowWhen("PlayerRank: RANK 5");
                // The new name is typed into the edit field. Closing the profile sends it, and the
                // server's name is checked after the garden shows it.
                device.Send("type PlayerNameEdit 新しい名前");
                device.Send("call ProfileWindow.OnClickCloseButton");

                device.ShowWhen("PlayerNameText: 新しい名前");
                Assert.Equal("新しい名前", server.State.Players[Device.KnownPlayerId].Name);
            }
        }

        /// <summary>With no favourite unit, the icon list under the favourites filter is empty, and it opens again so.</summary>
        [Fact]
        public void TheIconListOpensWithTheFilterMatchingNoUnit()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Unit 1 is unmarked as a favourite before login, so the favourites filter matches
                // no unit.
                server.State.Players[Device.KnownPlayerId].Unit(1)["favorited"] = false;
                device.EnterGarden();
                device.Send("call MainOverlayController.OnClickProfileButton");
                device.ShowWhen("PlayerRank: RANK 5");
                device.Send("call ProfileWindow.OnClickChangeIconButton");
                device.ShowWhen("FavoriteUnitSelectScreen", "NameText: 桜");
                // The filter is turned on, then the screen is closed, so the reopened list starts
                // with the same filter.
                device.Send("call UnitFilterToggle.OnClick");
                device.Send("call FavoriteUnitSelectScreen.OnClickClose");
                device.ShowWhen("PlayerRank: RANK 5");
                device.Send("call ProfileWindow.OnClickChangeIconButton");

                // The reopened list shows no unit icons, and Decide with nothing chosen must give
                // no error reply and no thrown exception.
                Assert.DoesNotContain("UnitIcon:", device.ShowWhen("FavoriteUnitSelectScreen.OnClickDecide"));
                Assert.DoesNotContain("error:", device.Send("call FavoriteUnitSelectScreen.OnClickDecide"));
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void LinkingTwitterFailsWithNobodySignedIn()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickOtherButton");
                device.ShowWhen("OtherWindow.OnClickSNSLinkButton");
                device.Send("call OtherWindow.OnClickSNSLinkButton");
                // Linking is tried only once the window shows Twitter as not linked.
                device.ShowWhen("TwitterText: Twitter：未連携");
                device.Send("call SNSLinkWindow.OnClickTwitterButton");
                Assert.Contains("Twitterとのアカウント連携に失敗しました。", device.ShowWhen("連携に失敗"));
            }
        }

        [Fact]
        public void ANewPlayersStoryPlaysLineByLine()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, null))
            {
                TapStart(device);
                device.ShowWhen("LoginButton");
                // The login button is pressed repeatedly until it leaves the screen, so the story
                // has started.
                Until(device, "tap LoginButton", "LoginButton");
                device.ShowWhen("SerifText: ……気がつくと、見知らぬ里に立っていた。");
                // Clicks on the story player go on until the first line is gone. The next line
                // must then show.
                Until(device, "call StoryPlayer.OnPointerClick", "SerifText: ……気がつくと、見知らぬ里に立っていた。");
                Assert.Contains("SerifText: あっ、目が覚めましたか？ ここは式姫たちの暮らす里です。", device.ShowWhen("SerifText: あっ、目が覚めましたか？ ここは式姫たちの暮らす里です。"));
            }
        }

        /// <summary>The present 昇格のお祝い (1000 player exp) takes rank 5 past 15.</summary>
        [Fact]
        public void ReachingRankFifteenAsksForAReview()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickPresentBoxButton");
                    // The rank-up comes from the three presents, one of which carries the 1000
                    // exp.
                    device.ShowWhen("PresentAllNum: 3");
                    device.Send("call PresentBoxWindow.OnClickReceiveAllButton");
                    device.ShowWhen("RewardsWindow");
                    Until(device, "call RewardsWindow.OnClickCloseButton", "下記の贈り物を一括で受け取りました");
                    // Up to 20 rounds of a half-second wait and a click on the rank-up display are
                    // tried, until the review prompt shows.
                    for (int i = 0; i < 20 && !device.ShowWhen("scene:").Contains("ReviewAlertWindow"); i++) device.Send("wait 0.5\ncall RankUpModule.OnClick");

                    Assert.Contains("ReviewAlertWindow", device.ShowWhen("ReviewAlertWindow"));
                    // The server rank after the prompt must be exactly 15.
                    Assert.Equal(15, player.GetInt("rank"));
                }
            }
        }

        [Fact]
        public void AnotherMembersSupplyIsPushedToTheOpenHunt()
        {
            using (var server = StandInServer.Start(0))
            {
                // The known player's profile is put into guild 1 with role 3. The owner is given
                // five of item 1301, which the supply call below uses.
                var member = server.State.Players[Device.KnownPlayerId].Profile;
                member["guild_id"] = 1;
                member["guild_name"] = "月影の社";
                member["guild_role"] = 3;
                server.State.Players[Device.OwnerPlayerId].Data["items"].AsArray().Add(JsonNode.Parse("{\"id\":900,\"item_code\":1301,\"num\":5}"));
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickGuildButton");
                    device.ShowWhen("HuntButton");
                    device.Send("tap HuntButton");
                    // Before the supply, the open hunt shows 10 left.
                    device.ShowWhen("残り10枚");
                    // The owner supplies 5 through the API while the known device sits on the hunt
                    // screen, sending nothing but waits.
                    SocialJobTests.Api(server, OwnerUuid, "huntings/supply", "{\"amount\":5,\"hunting_code\":1}");

                    // The count drops to 5 with no input from this device, so the change reaches
                    // it as a push.
                    Assert.Contains("残り5枚", device.ShowWhen("残り5枚"));
                }
            }
        }

        [Fact]
        public void EnteringTheWorldMapPlaysItsBgm()
        {
            using (var server = StandInServer.Start(0))
            {
                var requests = new ConcurrentQueue<string>();
                // Every request the server logs goes into the queue. The queue is read on the test
                // thread while the server adds to it.
                server.Log = requests.Enqueue;
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    device.Send("call GardenSceneController.OnClickExpeditionButton");
                    device.ShowWhen("scene: WorldMap");
                    // Requests are polled every 200 ms, up to 50 times, which gives the map up to
                    // ten seconds to ask for its music.
                    for (int i = 0; i < 50 && !requests.Any(r => r.Contains("/gameobject/bgm/storymap01")); i++) Thread.Sleep(200);
                    Assert.Contains(requests, r => r.Contains("/gameobject/bgm/storymap01"));
                }
            }
        }
    }
}
