// Stand-in of the game's API server, the shops: the general shop's categories and what they sell,
// the gold coin and surplus type paper exchanges, the paid-power pack shop, and the payment shop
// whose purchases the billing store (Google Play) pays (ShopProxy, PaymentShopProxy).
// What is sold comes from masters.json: shop_items (by shop category), paid_shops and
// payment_shops; a category's currency is its currency_item_code in shop_masters, and
// payment_age_limits caps a month's payments by the age type the player chose. What a player has
// bought is kept in the player's sections shop_counts, paid_shop_purchases and payments.
// (PaymentShopProxy.BuyAP, AP for power, is with the maps in ApiMaps.cs.)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        const int ITEM_KIND_LARGE_GOLD_COIN = 14;
        const int ITEM_KIND_SMALL_GOLD_COIN = 15;
        const int ITEM_KIND_KATAGAMI = 120;
        const int SHOP_CATEGORY_SOUL_POINT = 991;
        const int MAX_RARITY = 5;

        /// <summary>PaymentShopBuyWindow.OnPreparePayment's answers.</summary>
        const int PAYMENT_OK = 0;
        const int PAYMENT_AGE_LIMIT = 101;
        const int PAYMENT_COUNT_LIMIT = 102;

        void AddShopRoutes()
        {
            // ShopProxy.Load ?shop_category_code: what the category sells, with how often this
            // player has bought each; sold_at once a limited one is sold out.
            Get("shops", Need.Player, r => {
                int category;
                int.TryParse(r.Query("shop_category_code"), out category);
                return new JsonArray(ShopItems(category).Select(item => ShopItemBody(r.Player, item)).ToArray());
            });

            // ShopProxy.Buy {shop_category_code, item_code, shop_item_id, buy_count}: paid with
            // the category's currency, buy_count times the item's quantity.
            Post("shops", Need.Player, r => {
                var category = Int(r.Body, "shop_category_code");
                var num = Int(r.Body, "buy_count");
                var item = ShopItems(category).FirstOrDefault(i => (int)i["id"] == Int(r.Body, "shop_item_id"));
                if (item == null || (int)item["item_code"] != Int(r.Body, "item_code") || num < 1) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var count = Find(Stored(r.Player, "shop_counts"), "shop_item_id", (int)item["id"]);
                var bought = count == null ? 0 : IntOf(count, "count");
                if (IntOf(item, "limit_count") != 0 && bought + num > IntOf(item, "limit_count")) throw new ApiException(STATUS_PLAYER_ERROR, "売り切れました。");
                var currency = CurrencyOf(category);
                var price = IntOf(item, "price") * num;
                if (Held(r.Player, currency) < price) throw new ApiException(STATUS_PLAYER_ERROR, (string)S.MasterRow("item_masters", currency)["name"] + "が足りません。");

                Spend(r.Player, currency, price);
                AddItem(r.Player, (int)item["item_code"], IntOf(item, "quantity") * num);
                if (count == null) Stored(r.Player, "shop_counts").Add(new JsonObject { ["shop_item_id"] = (int)item["id"], ["count"] = num });
                else count["count"] = bought + num;
                return ShopItemBody(r.Player, item);
            });

            // ShopProxy.ExchangeGoldCoins: every gold coin held becomes its worth (kind_code) in
            // money.
            Post("shops/exchange_gold_coins", Need.Player, r => {
                var money = 0;
                foreach (var coin in r.Player.Items.Where(i => ItemKind((int)i["item_code"]) == ITEM_KIND_LARGE_GOLD_COIN || ItemKind((int)i["item_code"]) == ITEM_KIND_SMALL_GOLD_COIN))
                {
                    money += (int)coin["num"] * IntOf(S.MasterRow("item_masters", (int)coin["item_code"]), "kind_code");
                    coin["num"] = 0;
                }
                if (money == 0) throw new ApiException(STATUS_PLAYER_ERROR, "金貨を持っていません。");
                r.Player.SetInt("money", r.Player.GetInt("money") + money);
                return new JsonObject { ["money"] = r.Player.GetInt("money") };
            });

            // ShopProxy.ExchangeSouls: the type paper of a shikihime already at the highest
            // rarity is surplus; each sheet becomes one of the soul shop's currency.
            Post("shops/exchange_souls", Need.Player, r => {
                var souls = 0;
                foreach (var paper in r.Player.Items.Where(i => (int)i["num"] > 0 && ItemKind((int)i["item_code"]) == ITEM_KIND_KATAGAMI))
                {
                    var shikihime = IntOf(S.MasterRow("item_masters", (int)paper["item_code"]), "kind_code");
                    if (!r.Player.Units.Any(u => IntOf(u, "shikihime_code") == shikihime && IntOf(u, "rarity") == MAX_RARITY)) continue;
                    souls += (int)paper["num"];
                    paper["num"] = 0;
                }
                if (souls == 0) throw new ApiException(STATUS_PLAYER_ERROR, "交換できる型紙がありません。");
                AddItem(r.Player, CurrencyOf(SHOP_CATEGORY_SOUL_POINT), souls);
                return new JsonObject { ["num"] = souls };
            });

            // ShopProxy.LoadPaidPowerShop: the packs sold for paid power, with how often this
            // player has bought each.
            Get("paid_shops", Need.Player, r => new JsonArray(S.MasterList("paid_shops").Select(n => {
                var pack = PackBody(n.AsObject());
                pack["current_count"] = BoughtCount(r.Player, "paid_shop_purchases", "paid_shop_code", (int)pack["code"]);
                return (JsonNode)pack;
            }).ToArray()));

            // ShopProxy.BuyPaidPowerShopItem {paid_shop_code}: paid for with paid power only; the
            // pack's items go to the present box.
            Post("paid_shops/buy", Need.Player, r => {
                var pack = S.MasterRow("paid_shops", Int(r.Body, "paid_shop_code"));
                if (pack == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var bought = BoughtCount(r.Player, "paid_shop_purchases", "paid_shop_code", (int)pack["code"]);
                if (IntOf(pack, "maximum_count") != 0 && bought >= IntOf(pack, "maximum_count")) throw new ApiException(STATUS_PLAYER_ERROR, "購入回数の上限に達しています。");
                var price = IntOf(pack, "price");
                if (r.Player.GetInt("paid_point") < price) throw new ApiException(STATUS_PLAYER_ERROR, "有償神霊石が足りません。");

                r.Player.SetInt("paid_point", r.Player.GetInt("paid_point") - price);
                r.Player.SetInt("point", r.Player.GetInt("point") - price);
                Stored(r.Player, "paid_shop_purchases").Add(new JsonObject { ["paid_shop_code"] = (int)pack["code"], ["paid_at"] = Now() });
                SendPackItems(r.Player, pack);
                return new JsonObject { ["paid_point"] = r.Player.GetInt("paid_point"), ["point"] = r.Player.GetInt("point") };
            });

            // PaymentShopProxy.Load: what the payment shop sells, with how often this player has
            // bought each.
            Get("payment_shops", Need.Player, r => new JsonArray(S.MasterList("payment_shops").Select(n => {
                var shop = PackBody(n.AsObject());
                shop["current_count"] = BoughtCount(r.Player, "payments", "shop_code", (int)shop["code"]);
                return (JsonNode)shop;
            }).ToArray()));

            // PaymentShopProxy.PreparePayment {shop_code, age_type, os_type}: may the store
            // purchase start? {status}: 101 past the age type's monthly limit, 102 past the
            // item's purchase limit.
            Post("payment_shops/prepare_payment", Need.Player, r => {
                var shop = S.MasterRow("payment_shops", Int(r.Body, "shop_code"));
                if (shop == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var status = PAYMENT_OK;
                var limit = S.MasterRow("payment_age_limits", Int(r.Body, "age_type"), "age_type");
                var month = DateTime.Now.ToString("yyyy-MM");
                var spent = Stored(r.Player, "payments").Where(p => ((string)p["paid_at"]).StartsWith(month)).Sum(p => IntOf(p.AsObject(), "price"));
                if (IntOf(shop, "maximum_count") != 0 && BoughtCount(r.Player, "payments", "shop_code", (int)shop["code"]) >= IntOf(shop, "maximum_count")) status = PAYMENT_COUNT_LIMIT;
                else if (limit != null && spent + IntOf(shop, "price") > IntOf(limit, "monthly_yen")) status = PAYMENT_AGE_LIMIT;
                return new JsonObject { ["status"] = status };
            });

            // PaymentShopProxy.AfterPayment {purchase_token, product_id, receipt_data, …}: a
            // store purchase, once, gives its paid and free power; a pack's items go to the
            // present box.
            Post("payment_shops/after_payment", Need.Player, r => {
                var productId = Str(r.Body, "product_id");
                var token = Str(r.Body, "purchase_token");
                JsonNode receipt;
                try { receipt = JsonNode.Parse(Str(r.Body, "receipt_data") ?? ""); }
                catch (JsonException) { receipt = null; }
                var shop = S.MasterList("payment_shops").Select(n => n.AsObject()).FirstOrDefault(s => (string)s["android_product_id"] == productId);
                if (shop == null || receipt == null || (string)receipt["productId"] != productId || (string)receipt["orderId"] != token
                    || (string)receipt["developerPayload"] != r.Player.Id.ToString())
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "購入を確認できませんでした。");
                }
                if (Stored(r.Player, "payments").Any(p => (string)p["purchase_token"] == token)) throw new ApiException(STATUS_PLAYER_ERROR, "この購入は受け取り済みです。");

                Stored(r.Player, "payments").Add(new JsonObject {
                    ["shop_code"] = (int)shop["code"], ["price"] = IntOf(shop, "price"), ["purchase_token"] = token, ["paid_at"] = Now(),
                });
                r.Player.SetInt("paid_point", r.Player.GetInt("paid_point") + IntOf(shop, "add_charge_point"));
                r.Player.SetInt("free_point", r.Player.GetInt("free_point") + IntOf(shop, "add_free_point"));
                r.Player.SetInt("point", r.Player.GetInt("point") + IntOf(shop, "add_charge_point") + IntOf(shop, "add_free_point"));
                SendPackItems(r.Player, shop);
                return new JsonObject { ["point"] = r.Player.GetInt("point") };
            });
        }

        IEnumerable<JsonObject> ShopItems(int category)
        {
            return S.MasterList("shop_items").Select(n => n.AsObject()).Where(i => IntOf(i, "shop_category_code") == category);
        }

        JsonObject ShopItemBody(Player player, JsonObject item)
        {
            var body = item.DeepClone().AsObject();
            body.Remove("shop_category_code");
            var count = Find(Stored(player, "shop_counts"), "shop_item_id", (int)item["id"]);
            body["count"] = count == null ? 0 : IntOf(count, "count");
            if (IntOf(item, "limit_count") != 0 && IntOf(body, "count") >= IntOf(item, "limit_count")) body["sold_at"] = Now();
            return body;
        }

        /// <summary>The item a shop category is paid in.</summary>
        int CurrencyOf(int category)
        {
            var row = S.MasterList("shop_masters").SelectMany(shop => shop["categories"].AsArray()).Select(n => n.AsObject())
                .FirstOrDefault(c => (int)c["code"] == category);
            if (row == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
            return (int)row["currency_item_code"];
        }

        /// <summary>How much of an item the player has: money and power are the player's totals.</summary>
        int Held(Player player, int itemCode)
        {
            switch (ItemKind(itemCode))
            {
                case ITEM_KIND_MONEY: return player.GetInt("money");
                case ITEM_KIND_POWER: return player.GetInt("point");
            }
            var item = player.Item(itemCode);
            return item == null ? 0 : (int)item["num"];
        }

        void Spend(Player player, int itemCode, int num)
        {
            switch (ItemKind(itemCode))
            {
                case ITEM_KIND_MONEY: player.SetInt("money", player.GetInt("money") - num); return;
                case ITEM_KIND_POWER: SpendPoint(player, num); return;
            }
            var item = player.Item(itemCode);
            item["num"] = (int)item["num"] - num;
        }

        /// <summary>A pack as the client reads it: its items as {item_code, quantity}, and end_at
        /// always there (null for none), as the proxies index it.</summary>
        static JsonObject PackBody(JsonObject master)
        {
            var body = master.DeepClone().AsObject();
            if (!body.ContainsKey("end_at")) body["end_at"] = null;
            return body;
        }

        /// <summary>A section holds one row per purchase.</summary>
        static int BoughtCount(Player player, string section, string key, int code)
        {
            return Stored(player, section).Count(p => IntOf(p.AsObject(), key) == code);
        }

        /// <summary>Each of a pack's items becomes a present, named after the pack.</summary>
        static void SendPackItems(Player player, JsonObject pack)
        {
            foreach (JsonObject item in pack["pack_items"].AsArray()) AddPresent(player, (int)item["item_code"], (int)item["quantity"], (string)pack["name"]);
        }

        /// <summary>num of the item, as a present in the player's box.</summary>
        static void AddPresent(Player player, int itemCode, int num, string subject)
        {
            var id = player.Presents.Concat(player.ReceivedPresents).Select(p => (int)p["id"]).DefaultIfEmpty(0).Max() + 1;
            player.Presents.Add(new JsonObject {
                ["id"] = id, ["attach_code"] = itemCode, ["attach_num"] = num,
                ["subject"] = subject, ["time_limit_words"] = "", ["received_at_words"] = "",
            });
        }
    }
}
