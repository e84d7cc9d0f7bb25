/*
 * Drives a device from the garden through a next-challenge quest into the unit menu or the produce
 * menu, then acts on screens and checks both the text shown and the player's rows in the server
 * state. OpenByNextChallenge adds a quest master row and the player's matching quest before the
 * device is created, so the garden's next-challenge balloon offers that quest, and the quest kind
 * decides which menu its button leads to. Each test starts its own server and holds the player
 * object from the start, so its asserts read the rows the server changed after each action. Row
 * fetches one owned row by id for those asserts.
 */
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The key ring (doll) and emblem jobs of the unit menu and the produce menu, driven through the
    /// start against the stand-in server. Player 101 has a doll to strengthen and two material dolls,
    /// a 桜の記章 and two 修練の記章 (composing material), and the ore that emblems are made of
    /// (stubs/GameServer/data/players.json); the garden's next challenge leads to the menus, as the player reaches them.
    /// </summary>
    public class ProduceJobTests
    {
        /// <summary>
        /// Quest kinds written into the added quest master row: the tests expect kind 2 to lead to
        /// the unit menu and kind 8 to the produce menu.
        /// </summary>
        const int QUEST_KIND_ENHANCEMENT = 2;
        const int QUEST_KIND_KEYRING = 8;

        /// <summary>
        /// Parses a JSON array and moves each of its elements into the named master table of the
        /// server state.
        /// </summary>
        static void AddRows(StandInServer server, string key, string rows)
        {
            // ToList copies the elements first, because removing from the live array while
            // enumerating it would change the array mid-loop.
            foreach (var row in JsonNode.Parse(rows).AsArray().ToList())
            {
                // A JsonNode can have only one parent, so it is taken out of the parsed array
                // before Add; adding a node that still has a parent throws.
                row.Parent.AsArray().Remove(row);
                server.State.Masters[key].AsArray().Add(row);
            }
        }

        /// <summary>From the garden through the next challenge, a quest of this kind, into its menu,
        /// once it shows what is given too (the unit menu's buttons act on the unit shown, set once
        /// its name and power are).</summary>
        static Device OpenByNextChallenge(StandInServer server, int questKind, string scene, params string[] shown)
        {
            // Code 990 ties this master row to the player's quest entry below through quest_code;
            // only kind changes between callers.
            AddRows(server, "quest_masters", "[{\"code\":990,\"name\":\"次の挑戦\",\"kind\":" + questKind + ",\"kind_code\":0,\"kind_amount\":1," +
                "\"category\":0,\"position\":0,\"shikihime_code\":0,\"reward_item_code\":1,\"reward_item_amount\":100,\"beginning_at\":null,\"end_at\":null}]");
            // Replaces the player's whole quest list with the single entry for quest 990, so no
            // other quest can be the next challenge; it is set before the device is created.
            server.State.Players[Device.KnownPlayerId].Data["quests"] = JsonNode.Parse("[{\"id\":990,\"quest_code\":990,\"status\":1,\"kind_amount\":0}]");
            var device = new Device(server, Device.KnownPlayerUuid);
            device.EnterGarden();
            device.Send("call GardenSceneController.OnClickNextChallengeButton false");
            // The challenge button is pressed only after the balloon names the added quest.
            device.ShowWhen("QuestTitleText: 次の挑戦");
            device.Send("call NextChallengeBalloon.OnClickChallengeButton");
            // Waits until the scene name, the player name and every extra string in shown appear
            // together; the unit menu tests pass the unit's name and power here.
            device.ShowWhen(new[] { "scene: " + scene, "PlayerNameText" }.Concat(shown).ToArray());
            return device;
        }

        /// <summary>
        /// Returns the row with the given id from a section of the player's data, or null when none
        /// has it; SingleOrDefault throws if two rows share the id. ASoldDollBecomesSouls relies on
        /// the null.
        /// </summary>
        static JsonObject Row(Player player, string section, int id)
        {
            return player.Data[section].AsArray().Select(n => n.AsObject()).SingleOrDefault(o => (int)o["id"] == id);
        }

        [Fact]
        public void AUnitPutsOnAnEmblemAndTakesItOff()
        {
            using (var server = StandInServer.Start(0))
            {
                // Fetched before the device opens; the asserts read its emblem rows after each
                // action, relying on the server changing this same object.
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = OpenByNextChallenge(server, QUEST_KIND_ENHANCEMENT, "UnitMenu", "NameText: 桜", "PowerValue: 50"))
                {
                    device.Send("call UnitMenuSceneController.OnClickEmblemButton");
                    device.ShowWhen("EmblemEquipScreenPrefab(Clone)/EmblemListScrollView/CellBase(Clone)");
                    device.Send("tap EmblemListScrollView/CellBase(Clone)");
                    device.ShowWhen("EmblemDetailWindow.OnClickEquipButton");
                    device.Send("call EmblemDetailWindow.OnClickEquipButton");

                    // The confirmation toast and the emblem's name appear together, and emblem row
                    // 1 then records unit 1 as its wearer.
                    Assert.Contains("EmblemNameText: 桜の記章", device.ShowWhen("桜の記章を装備しました。"));
                    Assert.Equal(1, (int)Row(player, "emblems", 1)["unit_id"]);
                    // The detail window is closed first; the unequip button belongs to the equip
                    // screen beneath it.
                    device.Send("tap CloseButton");
                    device.Send("call EmblemEquipScreen.OnClickUnEquipButton");
                    device.ShowWhen("記章を外しました。");
                    // After taking it off, unit_id 0 marks the emblem as worn by no unit.
                    Assert.Equal(0, (int)Row(player, "emblems", 1)["unit_id"]);
                }
            }
        }

        [Fact]
        public void AUnitWearsADollInItsFirstSlot()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = OpenByNextChallenge(server, QUEST_KIND_ENHANCEMENT, "UnitMenu", "NameText: 桜", "PowerValue: 50"))
                {
                    device.Send("call UnitMenuSceneController.OnClickKeyRingsButton");
                    device.ShowWhen("KeyRingPrefab(Clone)/Install");
                    // Install[0] is the first slot, which is why the doll's position is expected
                    // to be 0 below.
                    device.Send("tap Install[0]");
                    Assert.Contains("KeyRingNameText: 木彫りの人形", device.ShowWhen("KeyRingScreen.OnClickEquipButton"));
                    device.Send("call KeyRingScreen.OnClickEquipButton");

                    // The slot's image appearing and the key ring screen prefab being gone show
                    // that equipping closed that screen and returned to the unit menu.
                    var screen = device.ShowWhen("KeyRingImage: [kr_8001]");
                    Assert.DoesNotContain("KeyRingScreenPrefab", screen);
                    Assert.Equal(1, (int)Row(player, "key_rings", 1)["unit_id"]);
                    Assert.Equal(0, (int)Row(player, "key_rings", 1)["position"]);
                }
            }
        }

        [Fact]
        public void TheProduceMenuOpensFromTheNextChallengeWithTheDollsOwned()
        {
            using (var server = StandInServer.Start(0))
            {
                                // Kind 8 leads into the produce menu; no extra text is awaited
                                // there.
                                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    Assert.Contains("[call] ProduceMenuSceneController.OnClickComposeEmblemButton", device.ShowWhen("scene: Produce"));
                    device.Send("call ProduceMenuSceneController.OnClickProduceButton");

                    // HaveNumText counts the three dolls owned over 50 with a full-width slash, so
                    // the awaited text must use that same character.
                    var screen = device.ShowWhen("HaveNumText: 3／50");
                    Assert.Contains("KeyRingNameText: 木彫りの人形", screen);
                }
            }
        }

        [Fact]
        public void ADollFedAMaterialDollLevelsUpAndGainsAnAbility()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickProduceButton");
                    device.ShowWhen("KeyRingNameText: 木彫りの人形");
                    // Decides the doll shown as the base to be strengthened, which opens the
                    // material screen.
                    device.Send("call ProduceSelectKeyRingScreen.OnClickDecideButton");
                    device.ShowWhen("ProduceMaterialScreen.OnClickMaterialIcon");
                    device.Send("call ProduceMaterialScreen.OnClickMaterialIcon");
                    device.ShowWhen("TutorialKeyRing");
                    device.Send("tap TutorialKeyRing");
                    device.Send("call ProduceSelectMaterialScreen.OnClickDecideButton");
                    // The preview of level 2, written with a full-width digit, confirms one
                    // material was chosen before the compose is decided.
                    device.ShowWhen("AfterLevelText: Lv２");
                    device.Send("call ProduceMaterialScreen.OnClickDecideButton");

                    // Both the result window's close button and the ability text must be up before
                    // the screen is checked.
                    var screen = device.ShowWhen("ProduceResultWindow.OnClickCloseButton", "AbilityText");
                    Assert.Contains("AbilityText: 物理", screen);
                    var ring = Row(player, "key_rings", 1);
                    Assert.Equal(2, (int)ring["level"]);
                    Assert.Equal(2, ring["passive_ability_codes"].AsArray().Count);
                    // Two material dolls of code 8003 existed at the start; exactly one left shows
                    // the compose consumed one.
                    Assert.Equal(1, player.Data["key_rings"].AsArray().Count(k => (int)k["key_ring_code"] == 8003));

                    // The lists refresh once the compose's particle has played a while: a second
                    // compose on the same screen takes the other material doll.
                    SocialJobTests.Until(device, "call ProduceResultWindow.OnClickCloseButton", "ProduceResultWindow");
                    device.Send("call ProduceMaterialScreen.OnClickMaterialIcon");
                    device.ShowWhen("ProduceSelectMaterialScreen.OnClickDecideButton", "TutorialKeyRing");
                    device.Send("tap TutorialKeyRing");
                    device.Send("call ProduceSelectMaterialScreen.OnClickDecideButton");
                    device.ShowWhen("ProduceMaterialScreen.OnClickDecideButton");
                    device.Send("call ProduceMaterialScreen.OnClickDecideButton");
                    // The second compose gives 1 exp and leaves no doll of code 8003, so both
                    // materials have now been consumed.
                    Assert.Contains("獲得経験値:1exp", device.ShowWhen("木彫りの人形を合成しました。"));
                    Assert.Equal(0, player.Data["key_rings"].AsArray().Count(k => (int)k["key_ring_code"] == 8003));
                }
            }
        }

        [Fact]
        public void ASoldDollBecomesSouls()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickSellButton");
                    device.ShowWhen("SellScreenPrefab(Clone)/KeyRingsListScrollView/CellBase(Clone)");
                    // Selects the first doll in the sell list; SellNumText then shows one chosen.
                    device.Send("tap CellBase(Clone)[0]");
                    device.ShowWhen("SellNumText: 1");
                    device.Send("call ProduceSellScreen.OnClickSellButton");
                    device.ShowWhen("ProduceSellConfirmWindow.OnClickDecideButton");
                    device.Send("call ProduceSellConfirmWindow.OnClickDecideButton");

                    // After the sale the count drops from 3 to 2 over 50, doll row 1 is gone, and
                    // item 8101 holds num 1.
                    var screen = device.ShowWhen("HaveNumText: 2／50");
                    Assert.Contains("KeyRingNumText: 1", screen);
                    Assert.Null(Row(player, "key_rings", 1));
                    Assert.Equal(1, (int)player.Item(8101)["num"]);
                }
            }
        }

        [Fact]
        public void AnEmblemIsMadeOfOre()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                // emblems are made once the main story has reached area 250 (妖の社, after 森の奥)
                player.SetInt("current_area_code", 250);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickProduceEmblemButton");
                    device.ShowWhen("ProduceEmblemSelectScreen.OnClickDecideButton");
                    device.Send("call ProduceEmblemSelectScreen.OnClickDecideButton");
                    // The first figure of PossessionText follows item 8301: 6 before producing and
                    // 5 after one emblem, matching the item's num asserted below.
                    Assert.Contains("EmblemNameText: 修練の記章", device.ShowWhen("PossessionText: 6/1"));
                    device.Send("call ProduceEmblemDetailScreen.OnClickProduceButton");

                    var screen = device.ShowWhen("ResultText: 修練の記章 / を生成しました。");
                    Assert.Contains("PossessionText: 5/1", screen);
                    Assert.Equal(5, (int)player.Item(8301)["num"]);
                    // Three emblems of code 8203 afterwards: the two owned at the start plus the
                    // one just made.
                    Assert.Equal(3, player.Data["emblems"].AsArray().Count(e => (int)e["emblem_code"] == 8203));
                }
            }
        }

        [Fact]
        public void AnEmblemComposedWithMaterialGainsExp()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    // the player's story is at area 2: making emblems is still locked
                    device.Send("call ProduceMenuSceneController.OnClickProduceEmblemButton");
                    // With the story still before area 250 the produce emblem button shows a lock
                    // notice naming the area where it opens; that notice must be closed before the
                    // compose button is reached.
                    Assert.Contains("妖の森 妖の社", device.ShowWhen("記章生成機能は"));
                    SocialJobTests.Until(device, "tap CloseButton", "記章生成機能は");
                    device.Send("call ProduceMenuSceneController.OnClickComposeEmblemButton");
                    device.ShowWhen("ComposeEmblemSelectScreen.OnClickDecideButton");
                    device.Send("call ComposeEmblemSelectScreen.OnClickDecideButton");
                    // With no material the base emblem needs 40 exp to rank up; once one material
                    // is chosen it needs 15, so that material is worth 25 exp (40 − 25 = 15).
                    device.ShowWhen("NextRankText: 次のランクまであと40exp");
                    device.Send("call ComposeEmblemSelectMaterialScreen.OnClickMaterialIcon");
                    device.ShowWhen("SelectMaterialScreenPrefab(Clone)/EmblemListScrollView/CellBase(Clone)");
                    device.Send("tap CellBase(Clone)");
                    device.Send("call ComposeEmblemMaterialListScreen.OnClickDecideButton");
                    device.ShowWhen("NextRankText: 次のランクまであと15exp");
                    device.Send("call ComposeEmblemSelectMaterialScreen.OnClickDecideButton");

                    Assert.Contains("獲得経験値:25exp / 次のランクまであと:15exp", device.ShowWhen("桜の記章を強化しました。"));
                    // Row 1 stores the 25 exp gained, and three emblems at the start down to two
                    // shows the material emblem was consumed.
                    Assert.Equal(25, (int)Row(player, "emblems", 1)["exp"]);
                    Assert.Equal(2, player.Data["emblems"].AsArray().Count);
                }
            }
        }
    }
}
