/*
 * Drives the game client through world map, tower, event, quest and title flows by sending command
 * lines to a Device connected to a StandInServer, then checks the player's JSON state held by that
 * server. Do is the basic step: it sends one line, requires the reply "ok" and returns the screen
 * text that ShowWhen gives for the expected strings. Row picks one object out of a named array of
 * a player's data by an integer key. Garden, OpenPartySelect and OpenTowerPartySelect chain Do
 * calls, so each call runs only after the previous screen's expected text has been waited for.
 * Tests that preset player data do it before these helpers start the flow.
 */
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The jobs of the maps, quests and titles, driven through the start as a player taps them,
    /// against the stand-in server's data (stubs/GameServer/data).
    /// </summary>
    public class MapJobTests
    {
        /// <summary>
        /// Callers pass as expected strings the text of the screen the command should lead to,
        /// often the name of the method the next step calls, so the returned text can also be
        /// searched for more asserts.
        /// </summary>
        internal static string Do(Device device, string line, params string[] expected)
        {
            // Checked before any waiting, so a rejected command fails at this step rather than at
            // a later wait.
            Assert.Equal("ok", device.Send(line));
            return device.ShowWhen(expected);
        }

        /// <summary>
        /// Returns the first object in the player's array named by list whose integer field key
        /// equals value, for example Row(player, "towers", "tower_code", 1) for tower 1; it is the
        /// node inside the player's data, so the tests' writes to it change what the server holds.
        /// </summary>
        internal static JsonObject Row(Player player, string list, string key, int value)
        {
            // First throws InvalidOperationException when no element matches, so a missing row
            // fails the test here.
            return player.Data[list].AsArray().Select(n => n.AsObject()).First(o => (int)o[key] == value);
        }

        /// <summary>Into the garden, once it has entered (its next-challenge button is set).</summary>
        internal static void Garden(Device device)
        {
            device.EnterGarden();
            // Every later step of these tests assumes the garden is up, which the next-challenge
            // button image marks.
            device.ShowWhen("NextChallengeButtonImage");
        }

        /// <summary>The garden's expedition button, then area 2 of the main region and its party select.</summary>
        internal static void OpenPartySelect(Device device, int areaPoint)
        {
            // areaPoint indexes the area points of the region はじまりの里; 0 is a cleared area that
            // takes skip tickets, 1 is 鎮守の森.
            Garden(device);
            Do(device, "call GardenSceneController.OnClickExpeditionButton", "scene: WorldMap", "RegionNameText: はじまりの里");
            Do(device, "call AreaPoint[" + areaPoint + "].OnClick", "[call] AreaInfoScreen.OnClickGoButton");
            // Ends with the party select open, its go button shown, so callers can pick a party or
            // edit one next.
            Do(device, "call AreaInfoScreen.OnClickGoButton", "[call] PartySelectScreen.OnClickGoExpeditionButton");
        }

        /// <summary>The garden's tower button, then the tower's first area point and its party select.</summary>
        static void OpenTowerPartySelect(Device device)
        {
            // Same path as OpenPartySelect, but through the tower button and its first area point.
            Garden(device);
            Do(device, "call GardenSceneController.OnClickTowerButton", "scene: TowerMap", "RegionNameText: 鬼ヶ島 一層");
            Do(device, "call TowerAreaPoint[0].OnClick", "[call] AreaInfoScreen.OnClickGoButton");
            Do(device, "call AreaInfoScreen.OnClickGoButton", "[call] PartySelectScreen.OnClickGoExpeditionButton");
        }

        /// <summary>
        /// Each test starts its own server and device in using blocks, which dispose the device
        /// first and the server last.
        /// </summary>
        [Fact]
        public void AnAreaOfTheWorldMapShowsItsCostEnemiesAndDrops()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                // The world map opens on region_001's background for the region はじまりの里.
                Assert.Contains("MapBG: [region_001]", Do(device, "call GardenSceneController.OnClickExpeditionButton", "scene: WorldMap", "RegionNameText: はじまりの里"));
                // Area 1 is 鎮守の森: its info shows a cost of 5 AP, enemy e_0002 and the drop
                // item_soul_001.
                Assert.Contains("RequiredApText: 5", Do(device, "call AreaPoint[1].OnClick", "AreaNameText: 鎮守の森", "Icon: [e_0002]", "Icon: [item_soul_001]"));
            }
        }

        [Fact]
        public void AnEditedPartyTakesAUnitFromTheOtherParty()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenPartySelect(device, 1);
                // The second party's edit screen; the tap below picks the unit at face icon index
                // 2, unit 3, which sits in the first party.
                Do(device, "call PartyListItem[1].OnClickEditButton", "[call] PartyEditScreen.OnClickDecideButton");
                Assert.Equal("ok", device.Send("tap UnitFaceIconPrefab(Clone)[2]"));
                var screen = Do(device, "call PartyEditScreen.OnClickDecideButton", "[call] PartySelectScreen.OnClickGoExpeditionButton");

                // Parties of kind 0 are read by position: index 1 should now hold unit 3 in its
                // first slot, and index 0 should no longer hold it anywhere.
                var parties = server.State.Players[Device.KnownPlayerId].Parties.Where(p => (int)p["kind"] == 0).ToList();
                Assert.Equal(3, (int)parties[1]["party_units"][0]["unit_id"]);
                Assert.DoesNotContain(parties[0]["party_units"].AsArray(), slot => (int)slot["unit_id"] == 3);
                // the skip tickets do not apply to this area: their panel stays hidden
                Assert.DoesNotContain("SpeedTicketModule", screen);
                // The client raised no exception during the whole flow.
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void TheRecommendedPartyTakesTheStrongestUnits()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // The first party of kind 0 is set to unit 3 alone, with unit_id 0 in the other
                // two slots, before the device opens it.
                var party = server.State.Players[Device.KnownPlayerId].Parties.First(p => (int)p["kind"] == 0);
                party["party_units"] = JsonNode.Parse("[{\"unit_id\":3,\"unit_index\":0},{\"unit_id\":0,\"unit_index\":1},{\"unit_id\":0,\"unit_index\":2}]");
                OpenPartySelect(device, 1);
                // The recommend button asks first, so the wait is for its YesButton.
                Do(device, "call PartySelectScreen.OnClickRecommendPartyButton", "YesButton");
                // Until gets the tap and the confirmation text, which should leave the screen once
                // the tap has landed.
                SocialJobTests.Until(device, "tap YesButton", "おまかせ編成を行ってもよろしいですか");

                // 120 is 桜 50 + 楓 40 + 椿 30, the powers the unit menu shows for units 1, 2 and 3.
                Assert.Contains("TotalPowerText: 120", device.ShowWhen("TotalPowerText: 120"));
                // The slots hold the units by falling power: unit 1 (50), unit 2 (40), unit 3
                // (30).
                Assert.Equal(new[] { 1, 2, 3 }, party["party_units"].AsArray().Select(s => (int)s["unit_id"]));
            }
        }

        /// <summary>Unit 3 has fallen in the tower: the recommended party 壱 leaves it out and sets out.</summary>
        [Fact]
        public void TheRecommendedTowerPartyLeavesOutTheFallenUnit()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenTowerPartySelect(device);
                Do(device, "call PartySelectScreen.OnClickRecommendPartyButton", "YesButton");
                SocialJobTests.Until(device, "tap YesButton", "おまかせ編成を行ってもよろしいですか");
                // The text 90 placed right before PartyText 弐 is party 壱's total: 50 + 40 from
                // units 1 and 2, without unit 3's 30.
                device.ShowWhen("TotalPowerText: 90\n  PartyText: 弐"); // party 壱: units 1 and 2
                Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));

                // Party 壱 goes out, and the battle scene must show both HP values.
                Assert.Contains("HpText: 330", Do(device, "call PartySelectScreen.OnClickGoExpeditionButton", "scene: SoloBattle", "HpText: 400"));
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void SkipTicketsFinishRunsOfAClearedAreaAtOnce()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Area 0 is cleared, so its party select shows the speed ticket module.
                OpenPartySelect(device, 0);
                Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));
                Do(device, "call SpeedTicketModule.OnClickUseSpeedTicket", "[call] SpeedTicketUseInfoWindow.OnClickDecisionButton");
                // Five tickets are spent at once, and the reward window shows 500 money for the
                // runs.
                var reward = Do(device, "call SpeedTicketUseInfoWindow.OnClickDecisionButton", "UseSpeedTicketNum: 5", "RewardMoneyNum: 500");

                Assert.Contains("GainExpText: +50", reward);
                // Item 201 (時の巻物) starts at 5, since buying 3 in the shop brings it to 8, so all
                // five were used here.
                Assert.Equal(0, (int)server.State.Players[Device.KnownPlayerId].Item(201)["num"]);
            }
        }

        [Fact]
        public void ACharacterMapAreaCostingMoreApThanHeldSellsApForPower()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call GardenSceneController.OnClickExpeditionButton", "scene: WorldMap", "RegionNameText: はじまりの里");
                // The character area button lists 桜's map; tapping its cell opens the CharMap
                // scene 桜の章.
                Do(device, "call MapModule.OnClickCharAreaButton", "JobNameText: 桜");
                Do(device, "tap CharMapsListScrollView/CellBase(Clone)", "scene: CharMap", "RegionNameText: 桜の章");
                Do(device, "call AreaPoint[0].OnClick", "[call] AreaInfoScreen.OnClickGoButton");
                // The area costs 50 AP, shown before the party select's go button is pressed.
                Do(device, "call AreaInfoScreen.OnClickGoButton", "SelectedAreaApNumText: 50");
                Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));
                // With too little AP held, the go button offers to spend 10 神霊石 instead of
                // starting.
                Do(device, "call PartySelectScreen.OnClickGoExpeditionButton", "PayPowerText: 神霊石を10個使用して");

                Do(device, "call BuyApWindow.OnClickYesButton", "神霊石でスタミナを回復しました", "ApText: 142／100");
                // The 130 神霊石 held at the start, minus the 10 paid here, leaves 120.
                Assert.Equal(120, server.State.Players[Device.KnownPlayerId].GetInt("point"));
            }
        }

        [Fact]
        public void AChestOfTheTowerGivesItsItems()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call GardenSceneController.OnClickTowerButton", "scene: TowerMap", "RegionNameText: 鬼ヶ島 一層");
                // ChestItem[0] is the first chest on the tower map; the result window lists its
                // item before it is closed.
                Do(device, "call ChestItem[0].OnClick", "[call] ChestResultWindow.OnClickCloseButton", "Icon: [item_soul_001]");

                var player = server.State.Players[Device.KnownPlayerId];
                // Opening the chest removes it from tower 1's chest list.
                Assert.Empty(Row(player, "towers", "tower_code", 1)["chests"].AsArray());
                // 15500 is the 15000 the player starts with plus 500 from the chest.
                Assert.Equal(15500 + 1500, player.GetInt("money")); // 1500: the first login's bonuses
            }
        }

        /// <summary>Party 弐 fights on with the HP and MP 桜 kept in the tower; the win drops a chest of the area.</summary>
        [Fact]
        public void ATowerBattleStartsAtTheHpKeptThereAndDropsAChestOfTheArea()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // A kept state for unit 1 at hp 150 and mp 10 is added to tower 1 before the
                // device opens the tower, so the battle starts there and not at full HP.
                var tower = Row(server.State.Players[Device.KnownPlayerId], "towers", "tower_code", 1);
                tower["units"].AsArray().Add(JsonNode.Parse("{\"id\":2,\"unit_id\":1,\"hp\":150,\"mp\":10}"));
                OpenTowerPartySelect(device);
                // Index 1 is party 弐, which holds unit 1.
                Assert.Equal("ok", device.Send("call PartyListItem[1].OnClickThis"));
                Assert.Contains("MpText: 10", Do(device, "call PartySelectScreen.OnClickGoExpeditionButton", "scene: SoloBattle", "HpText: 150"));
                // The result's again button marks the battle as over, after which the tower data
                // is read.
                device.ShowWhen("AgainText: もう一度");

                // Reads the tower node under State.Sync, the lock this file also takes when it
                // writes data while a device is connected.
                lock (server.State.Sync)
                {
                    // The newest chest comes from area 201, the area of the won battle.
                    Assert.Equal(201, (int)tower["chests"].AsArray().Last()["area_code"]);
                    // Unit 1's kept HP stays between 1 and the 150 it started at.
                    Assert.InRange((int)tower["units"].AsArray().Single(u => (int)u["unit_id"] == 1)["hp"], 1, 150);
                }
            }
        }

        [Fact]
        public void UnitsAttackingATowerWallLowerItsHp()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call GardenSceneController.OnClickTowerButton", "scene: TowerMap", "RegionNameText: 鬼ヶ島 一層");
                // TowerAreaPoint[1] is a wall at 40 of 40 HP.
                Do(device, "call TowerAreaPoint[1].OnClick", "Value: 40/40");
                Assert.Equal("ok", device.Send("tap UnitsListScrollView/CellBase(Clone)/UnitFaceIcon[0]"));
                // The first unit's attack takes 25 off: 40 - 25 = 15.
                Do(device, "call WallInfoScreen.OnClickDecideButton", "Value: 15/40", "[call] WallResultWindow.OnClickCloseButton");

                // The wall's HP is kept on area 202's row as wall_hp.
                Assert.Equal(15, (int)Row(server.State.Players[Device.KnownPlayerId], "areas", "area_code", 202)["wall_hp"]);
            }
        }

        [Fact]
        public void AUnitFallenInTheTowerIsRevived()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call GardenSceneController.OnClickTowerButton", "scene: TowerMap", "RegionNameText: 鬼ヶ島 一層");
                // The revive list shows c_0_003_0001, the icon that the unit menu shows for 椿.
                Do(device, "call TowerMapModule.OnClickReviveButton", "UnitIcon: [c_0_003_0001]");
                Assert.Equal("ok", device.Send("tap UnitsListScrollView/CellBase(Clone)/UnitFaceIcon"));
                Do(device, "call SelectReviveUnitScreen.OnClickDecideButton", "式姫を蘇生しました。");

                // The revived unit is the first of tower 1's units and is kept at 280 HP.
                Assert.Equal(280, (int)Row(server.State.Players[Device.KnownPlayerId], "towers", "tower_code", 1)["units"][0]["hp"]);
            }
        }

        [Fact]
        public void TheTowerRankingListsThePlayersByTheAreaReached()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call GardenSceneController.OnClickTowerButton", "scene: TowerMap", "RegionNameText: 鬼ヶ島 一層");
                // The ranking screen is ready once its toggle button shows.
                var ranking = Do(device, "call TowerMapModule.OnClickRankingButton", "[call] TowerRankingScreen.OnClickToggleButton");
                Assert.Contains("Rank: 1位", ranking);
                Assert.Contains("Name: 陰陽師はるか", ranking);
                // The score names the highest area reached in the tower.
                Assert.Contains("Score: 到達階層 第1坂 2", ranking);
            }
        }

        [Fact]
        public void TheEventBalloonLeadsToTheEventMap()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                // The event button's list shows the speedrun banner; the first button of its list
                // item opens the event map.
                Do(device, "call GardenSceneController.OnClickEventButton", "SpeedrunBanner(Clone)");
                Do(device, "tap EventListItemPrefab(Clone)/Button[0]", "scene: EventMap", "RegionNameText: 月夜の祭り");
            }
        }

        [Fact]
        public void ASubStoryOpensFromItsMenuOnItsMap()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                // The sub-story banner opens its menu, titled 狐の嫁入り, whose go button leads to
                // region_041's map.
                Do(device, "call GardenSceneController.OnClickEventButton", "SubStoryBanner(Clone)");
                Do(device, "tap SubStoryBanner(Clone)", "Title: 狐の嫁入り", "[call] SubStoryMenuScreen.OnClickGoRegionButton");
                Do(device, "call SubStoryMenuScreen.OnClickGoRegionButton", "scene: SubStoryMap", "MapBG: [region_041]");
            }
        }

        [Fact]
        public void AClaimedQuestPaysItsReward()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                // The quest list shows the cleared 鎮守の森 quest at 1 of 1, so it can be claimed.
                Do(device, "call MainOverlayController.OnClickQuestButton", "MainText: 「鎮守の森」を攻略する", "RewardText: 1/1");
                // The claim's reward window shows 10 of its reward and the AP now held.
                Assert.Contains("GetNumText: 10", Do(device, "call MainQuestItem[0].OnClickCompleteButton", "RewardTitleText: 実績報酬", "ApText: 52／100"));

                // After the claim, quest id 2's status is 3, and rank_exp has grown to 530.
                Assert.Equal(3, (int)Row(server.State.Players[Device.KnownPlayerId], "quests", "id", 2)["status"]);
                Assert.Equal(530, server.State.Players[Device.KnownPlayerId].GetInt("rank_exp"));
            }
        }

        /// <summary>A bulk claim of the daily tab sums the money of quests 1 and 6 on one tile; the
        /// next day's quest 1 still shows its own 1000, not the sum.</summary>
        [Fact]
        public void ABulkClaimSumsSharedRewardsAndTheNextDaysQuestShowsItsOwnAmount()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                // Quest 1 is set to status 2 with 3 of its 3 runs done, the same status as the
                // added quest 6 at 1 of 1.
                Row(player, "quests", "quest_code", 1)["status"] = 2;
                Row(player, "quests", "quest_code", 1)["kind_amount"] = 3;
                player.Data["quests"].AsArray().Add(new JsonObject { ["id"] = 6, ["quest_code"] = 6, ["status"] = 2, ["kind_amount"] = 1 });
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    Garden(device);
                    Do(device, "call MainOverlayController.OnClickQuestButton", "MainText: 式姫を強化する");
                    var claimed = Do(device, "call MainQuestWindow.OnCompleteAllButton", "下記の報酬を一括で受け取りました");
                    // 1100 is quest 1's 1000 plus quest 6's 100 on one money tile; dropping "\r"
                    // lets the multi-line fragment match on either line ending.
                    Assert.Contains("Icon: [item_money]\n  NumText: 1100\n", claimed.Replace("\r", ""));
                    Do(device, "call RewardsWindow.OnClickCloseButton", "[call] MainQuestWindow.OnClickCloseButton");
                    // The close call is repeated until the quest window is gone from the screen.
                    SocialJobTests.Until(device, "call MainQuestWindow.OnClickCloseButton", "[call] MainQuestWindow");

                    // The next day the server hands out the daily quests again (the stand-in does not
                    // renew them itself); the client keeps the masters it loaded at its start.
                    lock (server.State.Sync)
                    {
                        // The device is running now, so the reset to status 1 with no progress is
                        // made under State.Sync.
                        foreach (var code in new[] { 1, 6 })
                        {
                            Row(player, "quests", "quest_code", code)["status"] = 1;
                            Row(player, "quests", "quest_code", code)["kind_amount"] = 0;
                        }
                    }
                    var list = Do(device, "call MainOverlayController.OnClickQuestButton", "MainText: 「里の入り口」を3回攻略する", "MainText: 式姫を強化する");
                    // Quest 1's tile shows its own 1000 and progress 0/3, so the 1100 of the bulk
                    // claim did not stay on its reward.
                    Assert.Contains("Icon: [item_money]\n  NumText: 1000\n  RewardText: 0/3", list.Replace("\r", ""));
                    // Quest 6 likewise shows its own 100 at 0/1.
                    Assert.Contains("Icon: [item_money]\n  NumText: 100\n  RewardText: 0/1", list.Replace("\r", ""));
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void AHeldTitleIsSetFromTheProfile()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call MainOverlayController.OnClickProfileButton", "[call] ProfileWindow.OnClickTitleListButton");
                // The player holds one of three titles, and the decide button sets it.
                Do(device, "call ProfileWindow.OnClickTitleListButton", "HaveTitleNum: 獲得称号数 1/3");
                Do(device, "call TitleListWindow.OnClickDecideButton", "称号を変更しました");

                // The held title, code 1, is stored as the player's setting_title_code.
                Assert.Equal(1, server.State.Players[Device.KnownPlayerId].GetInt("setting_title_code"));
            }
        }

        [Fact]
        public void TheTitleListIsFilteredByKind()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                Do(device, "call MainOverlayController.OnClickProfileButton", "[call] ProfileWindow.OnClickTitleListButton");
                // Both titles are listed before filtering.
                Do(device, "call ProfileWindow.OnClickTitleListButton", "TitleNameText: 里の守り手", "TitleNameText: 桜の友");
                // one button for each of the eight kinds of title; the first is the plain titles'
                var filter = Do(device, "call TitleListWindow.OnClickFilterButon", "FilterKindButtonList7");
                // Waiting for index 7 and finding no index 8 shows exactly eight filter buttons,
                // numbered 0 to 7.
                Assert.DoesNotContain("FilterKindButtonList8", filter);
                Assert.Equal("ok", device.Send("tap FilterKindButtonList0"));
                var list = Do(device, "call TitleFilterWindow.OnClickDecideButton", "TitleNameText: 桜の友");

                // Only the plain titles' kind is picked, so 里の守り手 drops out while 桜の友 stays.
                Assert.DoesNotContain("TitleNameText: 里の守り手", list);
                Assert.Empty(device.Exceptions());
            }
        }
    }
}
