/*
 * Drives the gacha screens from the garden banner. OpenGachaMenu, Draw and TapThroughReveal open
 * the menu, confirm a draw and step through the reveal, each waiting on screen text before
 * returning. Rows and Prizes reduce the result screen and the server's player data to three counts
 * in the same order (菫, 鈴の鍵輪, 時の巻物), so a draw's server-side gain can be compared with the rows
 * shown. OnlySumire edits the master table in place and must run before the device connects. Each
 * test owns its own StandInServer and Device.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The gacha jobs, driven through the start against the stand-in server: the garden's gacha
    /// banner opens the menu of 式姫召喚 (power; 菫 with her costume, 鈴の鍵輪 or 時の巻物) and 鍵輪召喚
    /// (money), stubs/GameServer/data/masters.json gacha_masters and gacha_step_masters.
    /// </summary>
    public class GachaJobTests
    {
        static string OpenGachaMenu(Device device)
        {
            device.EnterGarden();
            device.Send("tap BannerListItemPrefab(Clone)/Button");
            // Returns the menu's screen once both gacha entries are listed, so callers can read
            // its remaining-draws text.
            return device.ShowWhen("scene: GachaMenu", "NameText: 式姫召喚", "NameText: 鍵輪召喚");
        }

        /// <summary>A draw from its button through the confirmation, until the reveal plays.</summary>
        static void Draw(Device device, string button, string confirmation)
        {
            device.Send("call GachaMenuSceneController." + button);
            device.ShowWhen(confirmation);
            // Repeats the tap until the confirmation is gone, so a tap sent before the button
            // reacts is not lost.
            SocialJobTests.Until(device, "tap YesButton", confirmation);
            // The skip-all button showing marks the reveal as started; callers read the server's
            // grants right after this returns.
            device.ShowWhen("GachaMovie.OnClickSkipAllButton");
        }

        /// <summary>Taps the reveal on (its lists and stories) until it closes.</summary>
        static void TapThroughReveal(Device device)
        {
            // At most 60 rounds, each waiting 0.5 before a tap, ending as soon as the screen no
            // longer offers OnClickMovie.
            for (int i = 0; i < 60 && device.ShowWhen("scene:").Contains("GachaMovie.OnClickMovie"); i++)
            {
                device.Send("wait 0.5\ncall GachaMovie.OnClickMovie");
            }
        }

        /// <summary>The result list's rows of each prize: 菫, 鈴の鍵輪 and 時の巻物.</summary>
        static int[] Rows(string screen)
        {
            var lines = screen.Split('\n');
            // Counts the lines that equal each icon row once trimmed of indentation; for example,
            // two 菫 rows and eight scroll rows give [2, 0, 8].
            return new[] { "UnitIcon: [c_0_021_0001]", "Icon: [kr_2101]", "Icon: [item_ticket]" }.Select(row => lines.Count(line => line.Trim() == row)).ToArray();
        }

        /// <summary>What the player has of 式姫召喚's prizes: units, key rings and 時の巻物.</summary>
        static int[] Prizes(Player player)
        {
            var keyRings = player.Data["key_rings"] as JsonArray;
            var scrolls = player.Item(201);
            // A missing key_rings array, or no item 201, counts as 0, so a player who never had
            // one still compares.
            return new[] { player.Units.Count(), keyRings == null ? 0 : keyRings.Count, scrolls == null ? 0 : (int)scrolls["num"] };
        }

        /// <summary>Only 菫 (with her costume) left in 式姫召喚's table.</summary>
        static void OnlySumire(StandInServer server)
        {
            foreach (JsonObject prize in server.State.MasterList("gacha_step_masters")[0]["gacha_item_masters"].AsArray())
            {
                // Every other prize's weight goes to 0, so each draw from the first step's table
                // yields item 21001.
                if ((int)prize["item_code"] != 21001) prize["weight"] = 0;
            }
        }

        [Fact]
        public void TheFreeDrawThenATenShotPaidFreePowerFirst()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = server.State.Players[Device.KnownPlayerId];
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    Assert.Contains("Count: 残り1回", OpenGachaMenu(device));
                    Draw(device, "OnClickSingleGachaButton", "式姫召喚を行います。");
                    TapThroughReveal(device);
                    Assert.Contains("Time: 終了しました", device.ShowWhen("本日の無料召喚は", "Time: 終了しました"));
                    // After the free single draw, the free row reads as ended and point stands at
                    // 130, the baseline for the ten-shot's cost.
                    Assert.Equal(130, player.GetInt("point"));

                    var before = Prizes(player);
                    Draw(device, "OnClickChainGachaButton", "式姫召喚を10回行います。");
                    // The ten-shot's gain per kind: the counts after minus the counts before,
                    // element by element.
                    var drawn = Prizes(player).Zip(before, (after, had) => after - had).ToArray();
                    device.Send("call GachaMovie.OnClickSkipAllButton");
                    // Waits only for the rows of kinds actually drawn, since a kind drawn zero
                    // times has no row.
                    var list = device.ShowWhen(new[] { "UnitIcon: [c_0_021_0001]", "Icon: [kr_2101]", "Icon: [item_ticket]" }.Where((row, i) => drawn[i] > 0).ToArray());
                    TapThroughReveal(device);

                    Assert.Equal(10, drawn.Sum());
                    Assert.Equal(drawn, Rows(list));
                    // The ten-shot takes point from 130 to 80, with free_point emptied to 0 and
                    // paid_point standing at 80.
                    Assert.Equal(new[] { 80, 0, 80 }, new[] { player.GetInt("point"), player.GetInt("free_point"), player.GetInt("paid_point") });
                    var record = (JsonObject)player.Data["gachas"][0];
                    // free_count 1 is the free single draw; count 2 counts both draws, the
                    // ten-shot once.
                    Assert.Equal(new[] { 1, 2 }, new[] { (int)record["free_count"], (int)record["count"] });
                    // the menu opens, and its list is rebuilt as each reveal closes, without a fault
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        /// <summary>The summon tutorial picks gacha 7 first, which the stand-in's masters do not hold:
        /// the menu falls back to its first gacha.</summary>
        [Fact]
        public void TheMenuOpensOnItsFirstGachaDuringTheTutorial()
        {
            using (var server = StandInServer.Start(0))
            {
                // With tutorial 107 no longer unlocked, the summon tutorial runs when the menu
                // opens.
                server.State.Players[Device.KnownPlayerId].UnlockedTutorials.Remove("107");
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    Assert.Contains("Count: 残り1回", OpenGachaMenu(device));
                    Assert.Empty(device.Exceptions());
                }
            }
        }

        [Fact]
        public void TheCatalogListsTheOddsTheDrawUses()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenGachaMenu(device);
                device.Send("call GachaMenuSceneController.OnClickGachaCatalogButton");
                var shikihime = device.ShowWhen("GachaCatalogWindow", "Name: 菫");
                device.Send("call GachaCatalogWindow.OnClickKeyRingButton");
                var keyRings = device.ShowWhen("Name: 鈴の鍵輪");
                device.Send("call GachaCatalogWindow.OnClickItemButton");
                var items = device.ShowWhen("Name: 時の巻物 ×1");

                var table = server.State.MasterList("gacha_step_masters")[0]["gacha_item_masters"].AsArray();
                // Each odds string is the prize's weight over the total weight, formatted as a
                // percentage with three decimals; a weight of 1 in a total of 8 gives 12.500%.
                var total = (double)table.Sum(prize => (int)prize["weight"]);
                Func<int, string> odds = code => ((int)table.First(prize => (int)prize["item_code"] == code)["weight"] / total).ToString("0.000%");
                // Carriage returns are removed so the two-line name-and-value pattern matches.
                Assert.Contains("Name: 菫\n  Value: " + odds(21001), shikihime.Replace("\r", ""));
                Assert.Contains("Name: 鈴の鍵輪\n  Value: " + odds(21002), keyRings.Replace("\r", ""));
                Assert.Contains("Name: 時の巻物 ×1\n  Value: " + odds(201), items.Replace("\r", ""));
            }
        }

        [Fact]
        public void ADrawnShikihimeIsRevealedAndTellsHerStory()
        {
            using (var server = StandInServer.Start(0))
            {
                OnlySumire(server);
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    OpenGachaMenu(device);
                    Draw(device, "OnClickSingleGachaButton", "式姫召喚を行います。");
                    // a tap skips the intro to the paper chips; the reveal of 菫 and her costume plays on
                    device.Send("call GachaMovie.OnClickMovie");
                    Assert.Contains("StatusText: Lv1", device.ShowWhen("UnitIcon: [c_0_021_0001]"));
                    device.Send("call GachaMovie.OnClickMovie");
                    Assert.Contains("Icon: [c_0_2101_0001]", device.ShowWhen("Text: 衣装一覧", "Icon: [c_0_2101_0001]"));
                    device.Send("call GachaMovie.OnClickMovie");
                    Assert.Contains("NameText: 菫", device.ShowWhen("SerifText: はじめまして、陰陽師はるかさま。菫と申します。"));
                    TapThroughReveal(device);

                    var player = server.State.Players[Device.KnownPlayerId];
                    // The newest unit and the newest avatar are the ones this draw added; avatar
                    // 2101 matches the costume icon c_0_2101_0001 shown above.
                    var sumire = player.Units.Last();
                    Assert.Equal("菫", (string)sumire["name"]);
                    // her stats are her job's at Lv1
                    Assert.Equal(new[] { 300, 33, 43, 63, 53, 32, 32 }, new[] { "max_hp", "total_physical_offence", "total_physical_defence",
                        "total_magical_offence", "total_magical_defence", "total_mind", "total_agility" }.Select(key => (int)sumire[key]));
                    Assert.Equal(2101, (int)player.Data["avatars"].AsArray().Last()["avatar_code"]);
                }
            }
        }

        [Fact]
        public void ThePrizesOpenTheirDetails()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                OpenGachaMenu(device);
                device.Send("call GachaMenuSceneController.OnClickGachaCatalogButton");
                device.ShowWhen("GachaCatalogWindow", "Name: 菫");
                // Each detail window is closed before the next opens, and the catalog itself is
                // closed last.
                device.Send("call GachaCatalogListItem.OnClickDetailButton");
                Assert.Contains("TitleText: 水弾 Lv.1", device.ShowWhen("ShikihimeDetailWindow", "NameText: 菫"));
                device.Send("call ShikihimeDetailWindow.OnClickCloseButton");
                device.Send("call GachaCatalogListItem.OnClickAvatarDetailButton");
                Assert.Contains("SkillTitleText: 清め雨Lv.1", device.ShowWhen("AvatarNameText: 菫 晴れ着 Lv.1"));
                device.Send("call AvatarInfoWindow.OnClickCloseButton");
                device.Send("call GachaCatalogWindow.OnClickCloseButton");

                // 鍵輪召喚 shows its one key ring
                device.Send("tap GachaListItemPrefab(Clone)/Button[1]");
                device.ShowWhen("Name: 鈴の鍵輪", "Price: 10000");
                device.Send("call GachaMenuSceneController.OnClickDetailButton");
                var keyRing = device.ShowWhen("KeyRingInfoWindow", "ItemName: 鈴の鍵輪");
                Assert.Contains("MaxLevel: 10", keyRing);
            }
        }
    }
}
