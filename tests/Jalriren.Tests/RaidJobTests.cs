/*
 * Drives one or two devices through the raid screens against the server and checks what each
 * device shows, along with the stored AP, money and blocked players of the known player.
 * StartServer gives both players titles and returns the lines those titles show as; the helpers
 * wait for these lines to know a room shows its owner and member. OpenRaidMenu, Recruit and
 * JoinWithFirstParty are used in that order: the host recruits before the member's room list or
 * secret key can reach the room. AfterASecond is used for taps on windows that fade in.
 */
using System;
using System.Linq;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The raid jobs driven through the start: the raid menu, a boss's details, recruiting and
    /// joining a room (the second device is the server's player 102), a secret room and the raid
    /// battle against the stand-in's battle server.
    /// </summary>
    public class RaidJobTests
    {
        const string SecondPlayerUuid = "00000000-0000-4000-8000-000000000002";

        /// <summary>The stand-in server, its two players wearing titles (a member's row shows it).</summary>
        static StandInServer StartServer(out string ownerTitle, out string memberTitle)
        {
            // Titles are set before any device connects. The known player, who hosts in these
            // tests, wears title 1 and OwnerPlayerId, who joins as the member, wears title 2.
            var server = StandInServer.Start(0);
            server.State.Players[Device.KnownPlayerId].SetInt("setting_title_code", 1);
            server.State.Players[Device.OwnerPlayerId].SetInt("setting_title_code", 2);
            // The expected lines are built from the same title master rows the game shows, so the
            // asserts follow the master data rather than fixed text.
            ownerTitle = "PlayerTitleText: " + (string)server.State.MasterRow("title_masters", 1)["name"];
            memberTitle = "PlayerTitleText: " + (string)server.State.MasterRow("title_masters", 2)["name"];
            return server;
        }

        /// <summary>Lets the game run a second (a window opens with a fade and takes no tap before), then sends the line.</summary>
        static string AfterASecond(Device device, string line)
        {
            // The pause and the line go out as one Send, and its reply is what callers compare
            // with "ok".
            return device.Send("wait 1\n" + line);
        }

        static void OpenRaidMenu(Device device)
        {
            device.EnterGarden();
            device.Send("call GardenSceneController.OnClickRaidButton");
            // The menu is ready only once today's boss tab is selected and the boss icon has
            // loaded; callers act on it after this.
            device.ShowWhen("TodayBossButtonImage: [SelectedFrame]", "Icon: [b_0001]");
        }

        /// <summary>From the garden to a recruiting room for today's boss, with the first party.</summary>
        static string Recruit(Device device, string ownerTitle, string secretKey = null)
        {
            OpenRaidMenu(device);
            device.Send("call BossListModule.OnClickDecideButton");
            device.ShowWhen("BossNameText: 大百足");
            // Without a key the reward screen's next button leads straight to party choice; with a
            // key the room is created under that key first.
            if (secretKey == null)
            {
                device.Send("call RaidBossRewardScreen.OnClickNextButton");
            }
            else
            {
                device.Send("call RaidBossRewardScreen.OnClickSecretRoomButton");
                // The create-room button text tells this key screen apart from the join version
                // the member sees.
                device.ShowWhen("ButtonText: 部屋を作成");
                device.Send("type SecretRoomKeyScreenPrefab(Clone)/InputField " + secretKey);
                device.Send("call SecretRoomKeyScreen.OnClickSubmitButton");
            }
            device.ShowWhen("PartyText: 壱");
            device.Send("call PartyListItem[0].OnClickThis");
            // The room is open once the owner's title and the remaining-time text show; that
            // screen is returned to the caller.
            return device.ShowWhen(ownerTitle, "RestTimeText");
        }

        /// <summary>From the room list (or the secret room's answer) into the room with the first party.</summary>
        static string JoinWithFirstParty(Device device, string ownerTitle, string memberTitle)
        {
            // The caller must already have entered a room from the list or by key; this picks the
            // first party and returns once both the owner's and the member's lines show.
            device.ShowWhen("PartyText: 壱");
            device.Send("call PartyListItem[0].OnClickThis");
            return device.ShowWhen(ownerTitle, memberTitle);
        }

        [Fact]
        public void TheRaidMenuShowsTodaysNormalAndEventBossesAndTheRoomTab()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenRaidMenu(device);
                // Today's boss is shown first, with its HP written with a thousands separator.
                Assert.Contains("HPText: 2,000", device.ShowWhen("TribeText: 蛇虫"));
                Assert.Contains("EnemyPartsPrefab(Clone): [b_0001]", device.ShowWhen("EnemyPartsPrefab(Clone)"));

                device.Send("call RaidMenuScreen.OnClickNormalBossList");
                // The normal list shows a different boss and HP from today's boss.
                Assert.Contains("HPText: 120", device.ShowWhen("NormalBossButtonImage: [SelectedFrame]", "TribeText: 鬼"));
                device.Send("call RaidMenuScreen.OnClickEventBossList");
                var eventList = device.ShowWhen("EventBossButtonImage: [EventSelectedFrame]");
                // The event boss reads as opening at rank 8, yet its row shows no sealed icon.
                Assert.Contains("RANK / 8で解放", eventList);
                Assert.DoesNotContain("SealedIconSprite", eventList);
                device.Send("call RaidMenuScreen.OnClickRoomList");
                Assert.Contains("RoomButtonImage: [SelectedFrame]", device.ShowWhen("RoomButtonImage: [SelectedFrame]"));
                // No exception may have been logged by the game across all the tab switches.
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void TheRoomFilterKeepsOneDifficultyAndOneBoss()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenRaidMenu(device);
                device.Send("call RaidMenuScreen.OnClickRoomList");
                device.ShowWhen("RoomButtonImage: [SelectedFrame]");
                device.Send("call RaidMenuScreen.OnClickFilterButton");
                // one button for each of the six difficulties
                Assert.Contains("DifficultyList/Child5", device.ShowWhen("DifficultyList/Child0", "BossFilterListItem.OnClick"));
                // Clearing every filter first makes the next tap choose a single difficulty and
                // the next call a single boss.
                device.Send("call RaidFilterScreen.OnClickAllReleaseButton");
                Assert.Equal("ok", device.Send("tap DifficultyList/Child1"));
                device.Send("call BossFilterListItem[0].OnClick");
                device.Send("call RaidFilterScreen.OnClose");

                // After closing with one difficulty and one boss chosen, the filter screen must be
                // gone and the warning about unselected items must not have appeared.
                var screen = device.Wait(2);
                Assert.Contains("RoomButtonImage: [SelectedFrame]", screen);
                Assert.DoesNotContain("以下のものが選択されていません", screen);
                Assert.DoesNotContain("RaidFilterScreen.OnClose", screen);
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void ABossShowsItsDescriptionLockedDifficultyAndRewards()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenRaidMenu(device);
                // Difficulty 3 is locked, so its sub button shows the rank-10 notice instead of
                // selecting it.
                device.Send("call BossListModule.OnClickDifficultySubButton 3");
                Assert.Contains("この難度はRANK10到達で解放されます。", device.ShowWhen("RANK10到達"));
                Assert.Equal("ok", AfterASecond(device, "tap CloseButton"));
                device.Send("call BossListModule.OnClickDescriptionButton");
                Assert.Contains("DescriptionText: 大百足の主が里へ", device.ShowWhen("DescriptionText"));
                Assert.Equal("ok", AfterASecond(device, "call RaidBossDescriptionWindow.OnClickCloseButton"));

                // Difficulty 2 is open, so deciding shows its icon on the reward screen and no
                // lock notice.
                device.Send("call BossListModule.OnClickDifficultyButton 2");
                device.Send("call BossListModule.OnClickDecideButton");
                var rewards = device.ShowWhen("BossNameText: 大百足", "DifficulutyImage: [RaidDifficultyIcons2]", "Icon: [item_soul_002]", "Icon: [item_soul_001]");
                Assert.Contains("Icon: [item_soul_001]", rewards);
                Assert.Contains("ItemRatio: ~50%", rewards);
                Assert.DoesNotContain("RANK10到達", rewards);
                Assert.Contains("RequireNumText: 10", rewards);
            }
        }

        [Fact]
        public void TheHostRecruitsCallsAHelperSendsAStampAndQuits()
        {
            string ownerTitle, memberTitle;
            using (var server = StartServer(out ownerTitle, out memberTitle))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Recruit leaves the host alone in the room; calling the NPC after confirming adds
                // a row that shows memberTitle.
                Recruit(device, ownerTitle);
                device.Send("call RecruitRoomScreen.OnClickCallNPCButton");
                device.ShowWhen("YesButton");
                Assert.Equal("ok", AfterASecond(device, "tap YesButton"));
                device.ShowWhen(memberTitle);

                // Opens the stamp set given by argument 2; tapping a stamp shows it in a balloon
                // in the room.
                device.Send("call StampModule.OnClickOpenStampButton 2");
                device.ShowWhen("Image: [stamp_002]");
                device.Send("tap StampIconPrefab(Clone)");
                device.ShowWhen("BgImage: [StampBalloon0]");

                // Cancelling as owner ends the recruiting and shows the matching message.
                device.Send("call RecruitRoomScreen.OnClickCancelButton");
                Assert.Contains("MainText: 募集を中断しました。", device.ShowWhen("募集を中断しました。"));
            }
        }

        /// <summary>The players wear no title (the shipped data): a row hides only the title's frame.</summary>
        [Fact]
        public void ARoomPushedToTheListIsJoinedByTheSecondDevice()
        {
            // The lines awaited are the players' names from the server's data, since no titles are
            // set in this test.
            const string owner = "PlayerNameText: 陰陽師はるか", member2 = "PlayerNameText: 式神使いあおい";
            using (var server = StandInServer.Start(0))
            using (var host = new Device(server, Device.KnownPlayerUuid))
            using (var member = new Device(server, SecondPlayerUuid))
            {
                // The member opens the room list before the host recruits, so the new room has to
                // appear in a list already on screen.
                OpenRaidMenu(member);
                member.Send("call RaidMenuScreen.OnClickRoomList");
                member.ShowWhen("RoomButtonImage: [SelectedFrame]");
                Recruit(host, owner);

                Assert.Contains("RoomListItem.OnClick", member.ShowWhen("OwnerNameText: 陰陽師はるか"));
                member.Send("call RoomListItem.OnClick");
                JoinWithFirstParty(member, owner, member2);
                // The host's screen must also show the member after the join.
                host.ShowWhen(member2);

                // The member leaving shows the left-room message, and neither device may have
                // logged an exception.
                member.Send("call JoinRoomScreen.OnClickCancelButton");
                Assert.Contains("MainText: 部屋を抜けました", member.ShowWhen("部屋を抜けました"));
                Assert.Empty(host.Exceptions().Concat(member.Exceptions()));
            }
        }

        [Fact]
        public void ASecretRoomIsFoundOnlyByItsKey()
        {
            string ownerTitle, memberTitle;
            using (var server = StartServer(out ownerTitle, out memberTitle))
            using (var host = new Device(server, Device.KnownPlayerUuid))
            using (var member = new Device(server, SecondPlayerUuid))
            {
                // The host creates the room under the key "hana"; the member first submits another
                // key and must get the not-found error, then joins with the right one.
                Recruit(host, ownerTitle, "hana");
                OpenRaidMenu(member);
                member.Send("call RaidMenuScreen.OnClickSecretRoomButton");
                member.ShowWhen("ButtonText: 部屋に入る");
                member.Send("type SecretRoomKeyScreenPrefab(Clone)/InputField nope");
                member.Send("call SecretRoomKeyScreen.OnClickSubmitButton");
                member.ShowWhen("ErrorMessageText: あいことばに合う部屋が見つかりません。");

                member.Send("type SecretRoomKeyScreenPrefab(Clone)/InputField hana");
                member.Send("call SecretRoomKeyScreen.OnClickSubmitButton");
                JoinWithFirstParty(member, ownerTitle, memberTitle);
                host.ShowWhen(memberTitle);
            }
        }

        [Fact]
        public void TheRaidBattleIsFoughtByBothMembersToItsResult()
        {
            string ownerTitle, memberTitle;
            using (var server = StartServer(out ownerTitle, out memberTitle))
            using (var host = new Device(server, Device.KnownPlayerUuid))
            using (var member = new Device(server, SecondPlayerUuid))
            {
                var owner = server.State.Players[Device.KnownPlayerId];
                // AP and money are read before the raid so its cost and reward can be checked as
                // differences.
                int ap = owner.GetInt("ap"), money = owner.GetInt("money");
                Recruit(host, ownerTitle);
                OpenRaidMenu(member);
                member.Send("call RaidMenuScreen.OnClickRoomList");
                member.ShowWhen("OwnerNameText: 陰陽師はるか");
                member.Send("call RoomListItem.OnClick");
                JoinWithFirstParty(member, ownerTitle, memberTitle);
                host.ShowWhen(memberTitle);

                // Only the host starts the battle; both devices must then reach the raid battle
                // scene against the same boss.
                host.Send("call RecruitRoomScreen.OnClickBattleStartButton");
                host.ShowWhen("YesButton");
                Assert.Equal("ok", AfterASecond(host, "tap YesButton"));
                Assert.Contains("FieldImage: [field_003]", host.ShowWhen("scene: RaidBattle", "UnitName: 大百足", "FieldImage: [field_003]"));
                Assert.Contains("scene: RaidBattle", member.ShowWhen("scene: RaidBattle", "UnitName: 大百足"));

                var result = host.ShowWhen("RewardMoneyNum: 500");
                Assert.Contains("AreaText: 大百足", result);
                // The result shows before the timer reaches zero.
                Assert.DoesNotContain("TimerText: 00:00", result);
                Assert.Contains("AreaText: 大百足", member.ShowWhen("RewardMoneyNum: 500"));
                // The raid cost the host 10 AP.
                Assert.Equal(ap - 10, owner.GetInt("ap"));
                Assert.Equal(money + 1500 + 500, owner.GetInt("money")); // 1500: the first login's bonuses

                // the report shows what each member's units did, and the host reports the member
                host.Send("call BattleResultWindow.OnClickReportButton");
                Assert.Contains("GiveDamageText", host.ShowWhen("UserName: 式神使いあおい", "ReportPartyListItem.OnClickReportProblemButton"));
                // Index 1 is the row whose report names OwnerPlayerId, the member, as the blocked
                // player.
                host.Send("call ReportPartyListItem[1].OnClickReportProblemButton");
                host.ShowWhen("ReportProblemWindow.OnClickReasonButton");
                host.Send("call ReportProblemWindow.OnClickReasonButton 0");
                host.Send("call ReportProblemWindow.OnClickReportButton");
                host.ShowWhen("ConfirmReportedWindow.OnClickClose");
                // Single requires exactly one blocked row, the one this report made.
                var block = owner.Data["blocked_players"].AsArray().Single();
                Assert.Equal(Device.OwnerPlayerId, (int)block["recipient_id"]);
                // Reason button 0 is stored as reason 1.
                Assert.Equal(1, (int)block["reason"]);
                Assert.Empty(host.Exceptions());
            }
        }

        [Fact]
        public void TheOwnerRetiringEndsTheRaidAndPaysItsAP()
        {
            string ownerTitle, memberTitle;
            using (var server = StartServer(out ownerTitle, out memberTitle))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var owner = server.State.Players[Device.KnownPlayerId];
                int ap = owner.GetInt("ap"), money = owner.GetInt("money");
                Recruit(device, ownerTitle);
                device.Send("call RecruitRoomScreen.OnClickBattleStartButton");
                device.ShowWhen("YesButton");
                Assert.Equal("ok", AfterASecond(device, "tap YesButton"));
                device.ShowWhen("scene: RaidBattle", "UnitName: 大百足");

                // Retiring returns the owner to the garden with AP already 10 lower and money
                // changed only by the login bonus, so the AP is paid even though no reward is
                // given.
                device.Send("call RaidBattleSceneController.OnClickRaidRetireMenu");
                device.Send("call RaidRetireMenu.OnClickRetireButton");
                Assert.Contains("ApText: " + (ap - 10) + "／", device.ShowWhen("scene: Garden", "ApText"));
                Assert.Equal(money + 1500, owner.GetInt("money")); // 1500: the first login's bonuses
            }
        }
    }
}
