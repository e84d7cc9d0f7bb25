using System.Linq;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The shop jobs, driven through the start against the stand-in server: the general shop that
    /// the menu bar opens (よろず屋, paid in money, and 魂玉交換所, paid in soul balls), its gold coin
    /// and type paper exchanges, the paid-power packs, the help window's jumps and the payment shop
    /// (stubs/GameServer/data/masters.json: shop_masters, shop_items, paid_shops, payment_shops).
    /// Player 101 holds gold coins, 桜's type paper (桜 is at the highest rarity) and paid power
    /// (stubs/GameServer/data/players.json).
    /// </summary>
    public class ShopJobTests
    {
        static Player Known(StandInServer server)
        {
            return server.State.Players[Device.KnownPlayerId];
        }

        /// <summary>From the garden, the menu bar's shop button; the shop opens on よろず屋, and the
        /// player leaves the gold coins that it offers to exchange.</summary>
        static string Shop(Device device)
        {
            device.EnterGarden();
            MapJobTests.Do(device, "call MainOverlayController.OnClickShopButton", "scene: Shop", "ShopTitleText: よろず屋", "ExchangeGoldNum: 2,300");
            return MapJobTests.Do(device, "call ExchangeGoldWindow.OnClickCancelButton", "ShopTitleText: よろず屋");
        }

        /// <summary>The screen once the connecting modal is gone; the player taps it while it stays.</summary>
        static string Connected(Device device)
        {
            var screen = device.ShowWhen("scene:");
            for (int i = 0; i < 20 && screen.Contains("通信中"); i++)
            {
                device.Send("wait 0.5\ntap HTTPConnectionModal");
                screen = device.ShowWhen("scene:");
            }
            return screen;
        }

        [Fact]
        public void BuyingInTheShopPaysMoneyUntilTheItemIsSoldOut()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Assert.Contains("StockText: 3回", Shop(device));
                MapJobTests.Do(device, "tap ItemButton[0]", "ItemTitleName: 時の巻物", "BuyNumText: 1");
                foreach (var line in new[] { "OnClickRight", "UpRight", "OnClickRight", "UpRight" }) device.Send("call BuyConfirmationWindow." + line);
                MapJobTests.Do(device, "call BuyConfirmationWindow.OnClickBuyButton", "時の巻物×1を3個購入しました");

                var screen = device.ShowWhen("StockText: 0回", "CurrencyItemNum: 12,000");
                Assert.Contains("StockText: 0回", screen);
                Assert.Contains("CurrencyItemNum: 12,000", screen);
                Assert.Equal(12000 + 1500, Known(server).GetInt("money")); // 1500: the login bonuses, shown once their windows open
                Assert.Equal(8, (int)Known(server).Item(201)["num"]);
                // the sold-out row no longer takes a tap
                Assert.Single(screen.Split('\n'), line => line.Contains("[tap]") && line.EndsWith("/ItemButton"));
            }
        }

        [Fact]
        public void GoldCoinsHeldAreExchangedForMoneyOnEnteringTheShop()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                MapJobTests.Do(device, "call MainOverlayController.OnClickShopButton", "ExchangeGoldNum: 2,300");
                var screen = MapJobTests.Do(device, "call ExchangeGoldWindow.OnClickExchangeButton", "CurrencyItemNum: 17,300");

                Assert.Contains("CurrencyItemNum: 17,300", screen);
                Assert.Equal(17300 + 1500, Known(server).GetInt("money")); // 1500: the login bonuses, shown once their windows open
                Assert.Equal(0, (int)Known(server).Item(1401)["num"] + (int)Known(server).Item(1501)["num"]);
            }
        }

        /// <summary>The soul balls that the surplus type paper becomes buy 反魂香 in 魂玉交換所.</summary>
        [Fact]
        public void SurplusTypePaperOfAShikihimeAtFullRarityBecomesSoulBallsThatBuy()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Shop(device);
                MapJobTests.Do(device, "tap ShopButton[1]", "ExchageKatagamiNum: 4");
                var screen = MapJobTests.Do(device, "call ExchangeKatagamiWindow.OnClickExchangeButton", "ShopTitleText: 魂玉交換所", "CurrencyItemNum: 4");
                Assert.Contains("CurrencyItemNum: 4", screen);
                Assert.Equal(0, (int)Known(server).Item(12001)["num"]);
                MapJobTests.Do(device, "tap ItemButton[0]", "ItemTitleName: 反魂香", "HaveCurrencyNum: 4");
                MapJobTests.Do(device, "call BuyConfirmationWindow.OnClickBuyButton", "反魂香×1を1個購入しました");

                Assert.Contains("CurrencyItemNum: 1", device.ShowWhen("CurrencyItemNum: 1"));
                Assert.Equal(1, (int)Known(server).Item(1601)["num"]);
                Assert.Equal(1, (int)Known(server).Item(202)["num"]);
            }
        }

        [Fact]
        public void APaidPowerPackIsPaidWithPaidPowerAndSentToThePresentBox()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Shop(device);
                MapJobTests.Do(device, "call ShopModule.OnClickPaidPowerShop", "TitleText: 修行の包み", "購入可能数あと：1");
                MapJobTests.Do(device, "tap ItemPackPrefab(Clone)", "修行の包みを購入しますか？");
                var screen = MapJobTests.Do(device, "call PurchasePackConfirmWindow.OnClickDecideButton", "修行の包みを購入しました。", "購入可能数あと：0");

                Assert.Contains("購入可能数あと：0", screen);
                Assert.Equal(50, Known(server).GetInt("paid_point"));
                Assert.Equal(80, Known(server).GetInt("point"));
                Assert.Equal(new[] { "201x3", "5001x5" }, Known(server).Presents.Where(p => (string)p["subject"] == "修行の包み").Select(p => p["attach_code"] + "x" + p["attach_num"]));
            }
        }

        [Fact]
        public void TheShopHelpListsWhatIsHeldAndJumpsToTheWorldMap()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Shop(device);
                var screen = MapJobTests.Do(device, "call ShopModule.OnClickShopHelp", "ButtonText: 探索へ", "ButtonText: 百鬼夜行へ");
                Assert.Equal(9, screen.Split('\n').Count(line => line.Contains("ItemNameText: ")));
                Assert.Contains("HaveNumText: 15,000", screen);
                Assert.Contains("HaveNumText: 130", screen);

                Assert.Contains("scene: WorldMap", MapJobTests.Do(device, "tap ShopHelpListItemPrefab(Clone)/Button[0]", "scene: WorldMap"));
            }
        }

        /// <summary>
        /// The store stand-in answers unpaid: the purchase is checked with the server, the store
        /// is asked and nothing is paid; past the age type's monthly limit the server refuses.
        /// </summary>
        [Fact]
        public void APaymentShopPurchaseIsCheckedByAgeAndLeftUnpaidByTheStore()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Shop(device);
                MapJobTests.Do(device, "call ShopModule.OnClickShopHelp", "ButtonText: 神霊石屋へ");
                MapJobTests.Do(device, "tap ShopHelpListItemPrefab(Clone)/Button[1]", "PaymentShopAgeWindow.OnClickChildButton");
                device.Send("call PaymentShopAgeWindow.OnClickChildButton 1");
                MapJobTests.Do(device, "call PaymentShopAgeWindow.OnClickOpenBuyWindowButton", "PriceText: 9,800円", "PriceText: 120円");

                MapJobTests.Do(device, "tap PaymentPowerItemPrefab(Clone)[1]", "神霊石1000個を購入しますか？");
                MapJobTests.Do(device, "call PaymentPackConfirmWindow.OnClickDecideButton", "年齢制限のため、このアイテムを購入できません。");
                SocialJobTests.Until(device, "tap CloseButton", "年齢制限のため");

                MapJobTests.Do(device, "tap PaymentPowerItemPrefab(Clone)[0]", "神霊石60個を購入しますか？");
                device.Send("call PaymentPackConfirmWindow.OnClickDecideButton");
                var screen = Connected(device);

                Assert.DoesNotContain("通信中", screen);
                Assert.Contains("PaymentShopBuyWindowPrefab", screen);
                Assert.Equal(130, Known(server).GetInt("point"));
                Assert.Equal(100, Known(server).GetInt("paid_point"));
                Assert.Empty(Known(server).Data["payments"].AsArray());
            }
        }
    }
}
