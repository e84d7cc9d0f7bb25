/*
 * Wraps the shop's payment endpoints: listing shops, preparing a purchase, reporting a finished
 * store purchase with its receipt, and buying AP with points. Prepare and after-payment requests
 * both carry the fixed os_type value, and their raw JSON responses go straight to the caller.
 * BuyAP is the only call here that changes shared state, writing the returned point and ap onto
 * App.core.playerVO.
 */
using System;
using System.Collections.Generic;
using LitJson;

using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;

namespace Jalriren.Proxy
{
    public class PaymentShopProxy : BaseProxy
    {
        /// <summary>
        /// Sent as os_type by PreparePayment and AfterPayment.
        /// </summary>
        const int os_type = 2;
        public PaymentShopProxy() { }

		/// <summary>
		/// ショップ一覧読み込み
		/// </summary>
		/// <param name="callback">成功コールバック</param>
        public void Load(Action<List<PaymentShopVO>> callback)
        {
            // callback is called without a null check, so it must be supplied.
            loader.GetJSON("/api/payment_shops.json", null, json => {
                callback(BuildPaymentShopVOs(json));
            });
        }

		/// <summary>
		/// ゲーム中の決済前のデータを取得する
		/// </summary>
		/// <param name="shop_code">ショップコード</param>
		/// <param name="callback">成功コールバック</param>
		public void PreparePayment(int shop_code, int age_type, Action<JsonData> callback)
        {
            JsonData p = new JsonData();
            p["shop_code"] = shop_code;
            p["age_type"] = age_type;
            p["os_type"] = os_type;

            loader.PostJSON("/api/payment_shops/prepare_payment.json", p, json => {
                callback(json);
            });
        }

		/// <summary>
		/// ゲームに戻ってきた時の決済処理
		/// </summary>
		/// <param name="transactionID">トランザクションID</param>
		/// <param name="callback">成功コールバック</param>
		public void AfterPayment(string productID, string receipt, string transactionID, string clientVersion, Action<JsonData> callback, AppLoader.ErrorCallback error_callback)
        {
            JsonData p = new JsonData();
			// The transaction ID is sent under the key purchase_token.
			p["purchase_token"] = transactionID;
            // jsonにはなかった項目ですが、送信は必要なので送っておきます
            p["product_id"] = productID;
            p["os_type"] = os_type;
            p["client_version"] = clientVersion;
            p["receipt_data"] = receipt;
		
			loader.PostJSON("/api/payment_shops/after_payment.json", p, json => {
                callback(json);
            }, error_callback);
        }

		public void BuyAP(Action callback, AppLoader.ErrorCallback error_callback = null)
		{
            loader.PostJSON("/api/payment_shops/buy_ap.json", null, json => {
                // The paid AP amount is read from game info and reported to the tracking manager
                // before the player's values are overwritten from the response.
                int apPower = App.core.gameInfoVO.paid_ap_power;
                AppsFlyerManager.Instance.trackSpentingPower(AppsFlyerManager.SpentPowerType.Ap, apPower);

                // Point and AP are taken as the server gives them rather than computed locally.
                // callback must be non-null.
                App.core.playerVO.point = (int)json["point"];
                App.core.playerVO.ap = (int)json["ap"];
                callback();
            }, error_callback);
        }

        private List<PaymentShopVO> BuildPaymentShopVOs(JsonData json)
        {
            var vos = new List<PaymentShopVO>();
            for (int i = 0; i < json.Count; i++) {
                PaymentShopVO my_vo = BuildPaymentShopVO(json[i]);
                vos.Add(my_vo);
            }
            return vos;
        }

        private PaymentShopVO BuildPaymentShopVO(JsonData json)
        {
            var vo = new PaymentShopVO();
            json2vo(vo, json);

            var itemJsons = json["pack_items"];
            var itemsVo = new List<ItemVO>();
            for (var i = 0; i < itemJsons.Count; i++) {
                var tmp_itemVo = BuildItemVO(itemJsons[i]);
                // Each pack item is built by BuildItemVO and then gets its count from "quantity",
                // overriding whatever num the builder set.
                tmp_itemVo.num = (int)itemJsons[i]["quantity"];
                var endJson = json["end_at"];
                // Casting to object makes this a plain reference null test.
                if ((Object)endJson != null)
                {
                    vo.end_at = DateTime.Parse(endJson.ToString());
                }
                itemsVo.Add(tmp_itemVo);
            }
            vo.pack_items = itemsVo;
            return vo;
        }
    }
}
