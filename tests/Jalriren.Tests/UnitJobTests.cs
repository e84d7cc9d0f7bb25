using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The unit menu's jobs, driven through the start against the stand-in server: player 101's units
    /// 桜 (Lv5, the player's rank), 楓 (Lv4) and 椿 (Lv3) (stubs/GameServer/data/players.json).
    /// The garden opens the unit menu from its next challenge when that is an enhancement quest.
    /// </summary>
    public class UnitJobTests
    {
        static JsonObject Unit(StandInServer server, int id)
        {
            return server.State.Players[Device.KnownPlayerId].Unit(id);
        }

        static int ItemNum(StandInServer server, int itemCode)
        {
            return (int)server.State.Players[Device.KnownPlayerId].Item(itemCode)["num"];
        }

        /// <summary>
        /// From the garden into the unit menu by the next challenge, the enhancement quest of
        /// masters.json; the menu opens on the list's first unit, 桜.
        /// </summary>
        static void OpenUnitMenu(StandInServer server, Device device)
        {
            server.State.Players[Device.KnownPlayerId].Data["quests"] = JsonNode.Parse("[{\"id\":6,\"quest_code\":6,\"status\":1,\"kind_amount\":0}]");
            device.EnterGarden();
            device.Send("call GardenSceneController.OnClickNextChallengeButton false");
            device.ShowWhen("QuestTitleText: 式姫を強化する");
            device.Send("call NextChallengeBalloon.OnClickChallengeButton");
            device.ShowWhen("scene: UnitMenu", "NameText: 桜", "PowerValue: 50");
        }

        /// <summary>The list in ascending level puts 椿 first; a tap on it shows 椿.</summary>
        static string PickTsubaki(Device device)
        {
            device.Send("call UnitMenuSceneController.OnClickSortAcsendingButton");
            device.ShowWhen("UnitIcon: [c_0_003_0001]");
            device.Send("tap CellBase(Clone)/UnitFaceIcon[0]");
            return device.ShowWhen("NameText: 椿", "PowerValue: 30");
        }

        /// <summary>The list shows all three units, as a phone's screen does; the third, then the second is picked.</summary>
        [Fact]
        public void ThePlayerPicksAUnitFromTheListAndMarksItFavorite()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                PickTsubaki(device);
                device.Send("tap CellBase(Clone)/UnitFaceIcon[2]");
                device.ShowWhen("NameText: 桜", "PowerValue: 50");
                device.Send("tap CellBase(Clone)/UnitFaceIcon[1]");
                var screen = device.ShowWhen("NameText: 楓", "PowerValue: 40");
                Assert.Contains("FavoriteButtonImage: [UnfavoriteSprite]", screen);
                Assert.Contains("MagicAtk: 37", screen);
                Assert.Contains("Agility: 53", screen);
                device.Send("call UnitMenuSceneController.OnClickFavoriteButton");

                Assert.Contains("NameText: 楓", device.ShowWhen("FavoriteButtonImage: [FavoriteSprite]"));
                Assert.True((bool)Unit(server, 2)["favorited"]);
            }
        }

        /// <summary>
        /// Holding the button spends gold into levels up to the player's rank: 椿 needs 100 to Lv4
        /// and 400 more to Lv5, and the whole 500 reaches the server.
        /// </summary>
        [Fact]
        public void HoldingTheLevelUpButtonSpendsGoldIntoLevels()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                PickTsubaki(device);
                device.Send("call UnitMenuSceneController.OnClickLevelUpButton");
                device.ShowWhen("LevelUpScreenPrefab(Clone)", "LevelText: Lv3");
                device.Send("press LevelUpModule/ShadingButton");
                device.ShowWhen("LevelText: Lv5", "MoneyText: 14,500");
                device.Send("release LevelUpModule/ShadingButton");

                var screen = device.ShowWhen("LevelUpAnimationScreen", "Num0: [NumSprites5]");
                Assert.Contains("Num0: [NumSprites3]", screen);
                Assert.Equal(5, (int)Unit(server, 3)["job_level"]);
                Assert.Equal(0, (int)Unit(server, 3)["exp"]);
                Assert.Equal(320, (int)Unit(server, 3)["max_hp"]);
                Assert.Equal(14500 + 1500, server.State.Players[Device.KnownPlayerId].GetInt("money")); // 1500: the login bonuses, shown once their windows open
            }
        }

        /// <summary>
        /// 鍛錬の書 take 桜 to level 1; then, with too few left, 御霊強化の札 (kind_code 2) takes her
        /// straight to level 2.
        /// </summary>
        [Fact]
        public void EnhancementSpendsTheMaterialsOrATicketAndRaisesThePower()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                device.Send("call UnitMenuSceneController.OnClickEnhancementButton");
                var screen = device.ShowWhen("Name: 鍛錬の書", "NeedNum: 2");
                Assert.Contains("HaveNum: 3", screen);
                device.Send("call EnhancementScreen.OnClickEnhancementButton");
                device.ShowWhen("AfterSoulGradeLevel: 2");
                device.Send("call EnhanceInfoWindow.OnClickDecisionButton");
                // the player skips the animation with a tap
                Until(device, "tap CanvasModal", "EnhanceInfoWindow");

                screen = device.ShowWhen("BeforePowerText: 50", "AfterPowerText: 60");
                Assert.Contains("NowEnhancementLevelText: 2", screen);
                Assert.Equal(1, (int)Unit(server, 1)["enhancement_level"]);
                Assert.Equal(60, (int)Unit(server, 1)["power"]);
                Assert.Equal(1, ItemNum(server, 9991));

                device.Send("call EnhanceResultWindow.OnclickCloseButton");
                device.Send("call EnhancementScreen.OnClickEnhancementButton");
                // the ticket, the one way left, is picked
                device.ShowWhen("NameText: 御霊強化の札", "PosessionNumText: 1個", "AfterSoulGradeLevel: 3");
                device.Send("call EnhanceInfoWindow.OnClickDecisionButton");
                Until(device, "tap CanvasModal", "EnhanceInfoWindow");

                Assert.Contains("AfterPowerText: 70", device.ShowWhen("BeforePowerText: 60", "AfterPowerText: 70"));
                Assert.Equal(2, (int)Unit(server, 1)["enhancement_level"]);
                Assert.Equal(0, ItemNum(server, 1801));
                Assert.Equal(1, ItemNum(server, 9991));
            }
        }

        [Fact]
        public void EvolvingSpendsTheSoulsForAStar()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                PickTsubaki(device);
                // 御霊強化の札 (1801, kind_code 2) is no 型紙 of 楓 (shikihime 2)
                device.Send("tap CellBase(Clone)/UnitFaceIcon[1]");
                Assert.Contains("EvolveNum: 0/10", device.ShowWhen("NameText: 楓", "PowerValue: 40"));
                device.Send("tap CellBase(Clone)/UnitFaceIcon[0]");
                Assert.Contains("EvolveNum: 10/10", device.ShowWhen("NameText: 椿", "PowerValue: 30"));
                device.Send("call UnitMenuSceneController.OnClikEvolveButton");
                var screen = device.ShowWhen("ItemName: 椿の型紙");
                Assert.Contains("AfterRarity: 4", screen);
                device.Send("call EvolveScreen.OnClickDecide");

                Assert.Contains("EvolveNum: 0/10", device.ShowWhen("EvolveAnimationScreen"));
                Assert.Equal(4, (int)Unit(server, 3)["rarity"]);
                Assert.Equal(0, ItemNum(server, 103));
            }
        }

        /// <summary>桜 sets 一閃, 燕返し, 鼓舞; the player swaps 鼓舞 (CT 12) for 居合 (CT 15).</summary>
        [Fact]
        public void ThePlayerSwapsASkill()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                device.Send("call UnitMenuSceneController.OnClickSelectSkillButton");
                device.ShowWhen("SkillSelectScreenPrefab(Clone)", "TitleText: 一閃 Lv.1");
                device.Send("call SelectableSkillListItem[2].OnClickButton");
                device.Send("call SelectableSkillListItem[3].OnClickButton");
                device.Send("call SkillSelectScreen.OnClickDecideButton");
                device.ShowWhen("scene: UnitMenu");
                device.Send("call UnitMenuSceneController.OnClickSkillButton");

                var screen = device.ShowWhen("CTValue: 15");
                Assert.DoesNotContain("CTValue: 12", screen);
                Assert.Equal(new[] { 1101, 1102, 1104 }, Unit(server, 1)["active_ability_codes"].AsArray().Select(n => (int)n));
            }
        }

        /// <summary>桜's three skills, then 椿's one (癒しの風, CT 10): 桜's other two leave the page.</summary>
        [Fact]
        public void TheSkillPageShowsOnlyThePickedUnitsSkills()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                device.Send("call UnitMenuSceneController.OnClickSkillButton");
                device.ShowWhen("CTValue: 12");
                PickTsubaki(device);

                var screen = device.ShowWhen("TitleText: 癒しの風 Lv.1");
                Assert.Contains("CTValue: 10", screen);
                Assert.DoesNotContain("CTValue: 12", screen);
                Assert.Empty(device.Exceptions());
            }
        }

        [Fact]
        public void ThePlayerDressesAUnitInACostumeAndGivesItADropBonus()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenUnitMenu(server, device);
                device.Send("call UnitMenuSceneController.OnClickAvatarButton");
                device.ShowWhen("AvatarNameText: 通常衣装", "StarText: 1");
                // the second of the list (the first is the unit's own look)
                device.Send("tap AvatarListItemPrefab(Clone)/Button[1]");
                device.Send("call AvatarModule.OnClickEquipButton");
                device.ShowWhen("AvatarNameText: 桜・晴れ着", "UnitIcon: [c_0_004_0001]");
                device.Send("call AvatarModule.OnClickAddBonusButton");
                device.ShowWhen("宝運の札の所持数: 1→0");
                device.Send("call AddAvatarBonusWindow.OnClickDecideButton");
                device.ShowWhen("桜・晴れ着に宝運を付与しました。");
                Until(device, "tap CloseButton", "宝運を付与しました");

                Assert.Contains("AvatarDate: あと", device.ShowWhen("AvatarDate"));
                var unit = Unit(server, 1);
                Assert.Equal(1, (int)unit["avatar_id"]);
                Assert.Equal(4, (int)unit["appearance_code"]);
                Assert.Equal(1, (int)unit["drop_bonus_level"]);
                Assert.Equal(0, ItemNum(server, 1701));
                Assert.Equal(4, server.State.Players[Device.KnownPlayerId].GetInt("favorite_appearance_code"));
            }
        }

        static void Until(Device device, string line, string gone)
        {
            SocialJobTests.Until(device, line, gone);
        }
    }
}
