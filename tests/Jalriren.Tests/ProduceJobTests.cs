using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The key ring (doll) and emblem jobs of the unit menu and the produce menu, driven through the
    /// start against the stand-in server. Player 1 gets two dolls to strengthen and sell, two
    /// material dolls, a 桜の記章 and two 修練の記章 (composing material), and the ore that emblems
    /// are made of; the garden's next challenge leads to the menus, as the player reaches them.
    /// </summary>
    public class ProduceJobTests
    {
        const int QUEST_KIND_ENHANCEMENT = 2;
        const int QUEST_KIND_KEYRING = 8;

        static void AddRows(StandInServer server, string key, string rows)
        {
            foreach (var row in JsonNode.Parse(rows).AsArray().ToList())
            {
                row.Parent.AsArray().Remove(row);
                server.State.Masters[key].AsArray().Add(row);
            }
        }

        static Player Seed(StandInServer server)
        {
            AddRows(server, "item_masters", "[" +
                "{\"code\":8001,\"name\":\"木彫りの人形\",\"kind\":1,\"kind_code\":8001,\"rarity\":1,\"image_name\":\"kr_8001\",\"so\":0}," +
                "{\"code\":8003,\"name\":\"練習人形\",\"kind\":1,\"kind_code\":8003,\"rarity\":1,\"image_name\":\"kr_8003\",\"so\":0}," +
                "{\"code\":8101,\"name\":\"人形の魂\",\"kind\":12,\"kind_code\":0,\"rarity\":1,\"image_name\":\"item_keyring_soul\",\"so\":0}," +
                "{\"code\":8201,\"name\":\"桜の記章\",\"kind\":160,\"kind_code\":8201,\"rarity\":1,\"image_name\":\"em_8201\",\"so\":0}," +
                "{\"code\":8202,\"name\":\"桜の記章\",\"kind\":160,\"kind_code\":8202,\"rarity\":2,\"image_name\":\"em_8202\",\"so\":0}," +
                "{\"code\":8203,\"name\":\"修練の記章\",\"kind\":160,\"kind_code\":8203,\"rarity\":1,\"image_name\":\"em_8203\",\"so\":0}," +
                "{\"code\":8301,\"name\":\"記章の鉱石\",\"kind\":161,\"kind_code\":0,\"rarity\":1,\"image_name\":\"item_emblem_ore\",\"so\":0}]");
            const string keyRing = "\"rarity\":1,\"first_passive_ability_code\":501,\"second_passive_ability_code\":0,\"selling_item_code\":8101," +
                "\"max_level\":5,\"exp_type\":1,\"active_ability_kind\":0,\"required_tribe_kind\":-1,\"required_attribute_kind\":-1";
            AddRows(server, "key_ring_masters", "[" +
                "{\"code\":8001,\"name\":\"木彫りの人形\",\"selling_item_num\":1,\"required_shikihime_code\":-1," + keyRing + "}," +
                "{\"code\":8003,\"name\":\"練習人形\",\"selling_item_num\":2,\"required_shikihime_code\":999," + keyRing + "}]");
            AddRows(server, "key_ring_composing_masters", "[{\"key_ring_code\":8001,\"passive_ability_code\":501,\"weight\":3}," +
                "{\"key_ring_code\":8001,\"passive_ability_code\":502,\"weight\":1}]");
            AddRows(server, "key_ring_level_masters", "[{\"level\":1,\"rarity\":1,\"exp_type\":1,\"required_quantity\":1}," +
                "{\"level\":2,\"rarity\":1,\"exp_type\":1,\"required_quantity\":3},{\"level\":3,\"rarity\":1,\"exp_type\":1,\"required_quantity\":4}]");
            AddRows(server, "passive_ability_masters", "[{\"code\":501,\"description\":\"物理攻撃+5%\",\"offense_attr1_percent\":50}," +
                "{\"code\":502,\"description\":\"物理防御+5%\",\"defense_attr1_percent\":50},{\"code\":511,\"description\":\"HP+3%\",\"hp_percent\":30}," +
                "{\"code\":512,\"description\":\"刀の心得\",\"offense_attr1_percent\":50}]");
            AddRows(server, "emblem_masters", "[" +
                "{\"code\":8201,\"name\":\"桜の記章\",\"shikihime_code\":1,\"kind\":1,\"role\":1,\"rank\":1,\"normal_passive_ability_code\":511,\"role_passive_ability_code\":512,\"composing_exp\":10}," +
                "{\"code\":8202,\"name\":\"桜の記章\",\"shikihime_code\":1,\"kind\":1,\"role\":1,\"rank\":2,\"normal_passive_ability_code\":511,\"role_passive_ability_code\":512,\"composing_exp\":20}," +
                "{\"code\":8203,\"name\":\"修練の記章\",\"shikihime_code\":999,\"kind\":9,\"role\":0,\"rank\":1,\"normal_passive_ability_code\":0,\"role_passive_ability_code\":0,\"composing_exp\":25}]");
            AddRows(server, "emblem_rank_masters", "[{\"rank\":1,\"required_exp\":40},{\"rank\":2,\"required_exp\":100}]");
            AddRows(server, "emblem_product_masters", "[{\"code\":1,\"emblem_code\":8201,\"required_item_masters\":[{\"item_code\":8301,\"num\":3}]}," +
                "{\"code\":2,\"emblem_code\":8202,\"required_item_masters\":[{\"item_code\":8301,\"num\":6}]}," +
                "{\"code\":3,\"emblem_code\":8203,\"required_item_masters\":[{\"item_code\":8301,\"num\":1}]}]");

            var player = server.State.Players[1];
            player.Data["items"].AsArray().Add(JsonNode.Parse("{\"id\":9001,\"item_code\":8301,\"num\":6}"));
            player.Data["key_rings"] = JsonNode.Parse("[" +
                "{\"id\":1,\"key_ring_code\":8001,\"exp\":0,\"level\":1,\"unit_id\":0,\"position\":0,\"favorited\":false,\"passive_ability_codes\":[501]}," +
                "{\"id\":2,\"key_ring_code\":8003,\"exp\":0,\"level\":1,\"unit_id\":0,\"position\":0,\"favorited\":false,\"passive_ability_codes\":[]}," +
                "{\"id\":3,\"key_ring_code\":8003,\"exp\":0,\"level\":1,\"unit_id\":0,\"position\":0,\"favorited\":false,\"passive_ability_codes\":[]}]");
            player.Data["emblems"] = JsonNode.Parse("[{\"id\":1,\"emblem_code\":8201,\"unit_id\":0,\"rank\":1,\"kind\":1,\"exp\":0,\"favorited\":false}," +
                "{\"id\":2,\"emblem_code\":8203,\"unit_id\":0,\"rank\":1,\"kind\":9,\"exp\":0,\"favorited\":false}," +
                "{\"id\":3,\"emblem_code\":8203,\"unit_id\":0,\"rank\":1,\"kind\":9,\"exp\":0,\"favorited\":false}]");
            return player;
        }

        /// <summary>
        /// The unit menu shows a unit's skills and enhancement souls: unit 1 gets a skill, and its
        /// enhancement code a master row, where the data has none.
        /// </summary>
        static void SeedUnitMenu(StandInServer server)
        {
            var unit = server.State.Players[1].Unit(1);
            if (unit["active_ability_codes"].AsArray().Count == 0)
            {
                AddRows(server, "active_ability_masters", "[{\"code\":990101,\"name\":\"斬撃\",\"kind\":1,\"level\":1,\"description\":\"敵一体を斬る\"," +
                    "\"bonus1_attrs\":[],\"bonus2_attrs\":[],\"bonus3_attrs\":[],\"attack_attrs\":[]}]");
                unit["active_ability_codes"] = JsonNode.Parse("[990101]");
            }
            if (server.State.MasterRow("enhancement_masters", (int)unit["enhancement_code"]) == null)
            {
                AddRows(server, "enhancement_masters", "[{\"code\":" + (int)unit["enhancement_code"] + ",\"shikihime_code\":1,\"level\":1,\"required_item_masters\":[]}]");
            }
            if (server.State.MasterRow("enhancement_grade_masters", 1, "level") == null)
            {
                AddRows(server, "enhancement_grade_masters", "[{\"level\":1,\"grade\":1,\"max_key_ring_count\":3}]");
            }
        }

        /// <summary>From the garden through the next challenge, a quest of this kind, into its menu.</summary>
        static Device OpenByNextChallenge(StandInServer server, int questKind, string scene)
        {
            AddRows(server, "quest_masters", "[{\"code\":990,\"name\":\"次の挑戦\",\"kind\":" + questKind + ",\"kind_code\":0,\"kind_amount\":1," +
                "\"category\":0,\"position\":0,\"shikihime_code\":0,\"reward_item_code\":1,\"reward_item_amount\":100,\"beginning_at\":null,\"end_at\":null}]");
            server.State.Players[1].Data["quests"] = JsonNode.Parse("[{\"id\":990,\"quest_code\":990,\"status\":1,\"kind_amount\":0}]");
            var device = new Device(server, Device.KnownPlayerUuid);
            device.EnterGarden();
            device.Send("call GardenSceneController.OnClickNextChallengeButton false");
            device.ShowWhen("QuestTitleText: 次の挑戦");
            device.Send("call NextChallengeBalloon.OnClickChallengeButton");
            device.ShowWhen("scene: " + scene, "PlayerNameText");
            return device;
        }

        static JsonObject Row(Player player, string section, int id)
        {
            return player.Data[section].AsArray().Select(n => n.AsObject()).SingleOrDefault(o => (int)o["id"] == id);
        }

        [Fact]
        public void AUnitPutsOnAnEmblemAndTakesItOff()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = Seed(server);
                SeedUnitMenu(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_ENHANCEMENT, "UnitMenu"))
                {
                    device.Send("call UnitMenuSceneController.OnClickEmblemButton");
                    device.ShowWhen("EmblemEquipScreenPrefab(Clone)/EmblemListScrollView/CellBase(Clone)");
                    device.Send("tap EmblemListScrollView/CellBase(Clone)");
                    device.ShowWhen("EmblemDetailWindow.OnClickEquipButton");
                    device.Send("call EmblemDetailWindow.OnClickEquipButton");

                    Assert.Contains("EmblemNameText: 桜の記章", device.ShowWhen("桜の記章を装備しました。"));
                    Assert.Equal(1, (int)Row(player, "emblems", 1)["unit_id"]);
                    device.Send("tap CloseButton");
                    device.Send("call EmblemEquipScreen.OnClickUnEquipButton");
                    device.ShowWhen("記章を外しました。");
                    Assert.Equal(0, (int)Row(player, "emblems", 1)["unit_id"]);
                }
            }
        }

        [Fact]
        public void AUnitWearsADollInItsFirstSlot()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = Seed(server);
                SeedUnitMenu(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_ENHANCEMENT, "UnitMenu"))
                {
                    device.Send("call UnitMenuSceneController.OnClickKeyRingsButton");
                    device.ShowWhen("KeyRingPrefab(Clone)/Install");
                    device.Send("tap Install[0]");
                    Assert.Contains("KeyRingNameText: 木彫りの人形", device.ShowWhen("KeyRingScreen.OnClickEquipButton"));
                    device.Send("call KeyRingScreen.OnClickEquipButton");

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
                Seed(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    Assert.Contains("[call] ProduceMenuSceneController.OnClickComposeEmblemButton", device.ShowWhen("scene: Produce"));
                    device.Send("call ProduceMenuSceneController.OnClickProduceButton");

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
                var player = Seed(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickProduceButton");
                    device.ShowWhen("KeyRingNameText: 木彫りの人形");
                    device.Send("call ProduceSelectKeyRingScreen.OnClickDecideButton");
                    device.ShowWhen("ProduceMaterialScreen.OnClickMaterialIcon");
                    device.Send("call ProduceMaterialScreen.OnClickMaterialIcon");
                    device.ShowWhen("TutorialKeyRing");
                    device.Send("tap TutorialKeyRing");
                    device.Send("call ProduceSelectMaterialScreen.OnClickDecideButton");
                    device.ShowWhen("AfterLevelText: Lv２");
                    device.Send("call ProduceMaterialScreen.OnClickDecideButton");

                    var screen = device.ShowWhen("ProduceResultWindow.OnClickCloseButton", "AbilityText");
                    Assert.Contains("AbilityText: 物理", screen);
                    var ring = Row(player, "key_rings", 1);
                    Assert.Equal(2, (int)ring["level"]);
                    Assert.Equal(2, ring["passive_ability_codes"].AsArray().Count);
                    Assert.Equal(1, player.Data["key_rings"].AsArray().Count(k => (int)k["key_ring_code"] == 8003));
                }
            }
        }

        [Fact]
        public void ASoldDollBecomesSouls()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = Seed(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickSellButton");
                    device.ShowWhen("SellScreenPrefab(Clone)/KeyRingsListScrollView/CellBase(Clone)");
                    device.Send("tap CellBase(Clone)");
                    device.ShowWhen("SellNumText: 1");
                    device.Send("call ProduceSellScreen.OnClickSellButton");
                    device.ShowWhen("ProduceSellConfirmWindow.OnClickDecideButton");
                    device.Send("call ProduceSellConfirmWindow.OnClickDecideButton");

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
                var player = Seed(server);
                // emblems are made once area 250 is cleared
                player.SetInt("current_area_code", 250);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickProduceEmblemButton");
                    device.ShowWhen("ProduceEmblemSelectScreen.OnClickDecideButton");
                    device.Send("call ProduceEmblemSelectScreen.OnClickDecideButton");
                    Assert.Contains("EmblemNameText: 修練の記章", device.ShowWhen("PossessionText: 6/1"));
                    device.Send("call ProduceEmblemDetailScreen.OnClickProduceButton");

                    var screen = device.ShowWhen("ResultText: 修練の記章 / を生成しました。");
                    Assert.Contains("PossessionText: 5/1", screen);
                    Assert.Equal(5, (int)player.Item(8301)["num"]);
                    Assert.Equal(3, player.Data["emblems"].AsArray().Count(e => (int)e["emblem_code"] == 8203));
                }
            }
        }

        [Fact]
        public void AnEmblemComposedWithMaterialGainsExp()
        {
            using (var server = StandInServer.Start(0))
            {
                var player = Seed(server);
                using (var device = OpenByNextChallenge(server, QUEST_KIND_KEYRING, "Produce"))
                {
                    device.Send("call ProduceMenuSceneController.OnClickComposeEmblemButton");
                    device.ShowWhen("ComposeEmblemSelectScreen.OnClickDecideButton");
                    device.Send("call ComposeEmblemSelectScreen.OnClickDecideButton");
                    device.ShowWhen("NextRankText: 次のランクまであと40exp");
                    device.Send("call ComposeEmblemSelectMaterialScreen.OnClickMaterialIcon");
                    device.ShowWhen("SelectMaterialScreenPrefab(Clone)/EmblemListScrollView/CellBase(Clone)");
                    device.Send("tap CellBase(Clone)");
                    device.Send("call ComposeEmblemMaterialListScreen.OnClickDecideButton");
                    device.ShowWhen("NextRankText: 次のランクまであと15exp");
                    device.Send("call ComposeEmblemSelectMaterialScreen.OnClickDecideButton");

                    Assert.Contains("獲得経験値:25exp / 次のランクまであと:15exp", device.ShowWhen("桜の記章を強化しました。"));
                    Assert.Equal(25, (int)Row(player, "emblems", 1)["exp"]);
                    Assert.Equal(2, player.Data["emblems"].AsArray().Count);
                }
            }
        }
    }
}
