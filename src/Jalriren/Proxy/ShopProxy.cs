/*
 * Loads shop stock and paid packs, and posts purchases and exchanges to the server. The purchase
 * and exchange methods ignore the response body and only call the callback once the request
 * returns. Load and LoadPaidPowerShop build lists of value objects with json2vo, and each paid
 * pack also gets its contained items through BuildItemVO.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.Core;
using LitJson;

namespace Jalriren.Proxy
{
	public class ShopProxy : BaseProxy
	{	
		public ShopProxy()
		{

		}

		public void Load(int shopCategoryCode, Action<List<ShopItemVO>> callback)
		{
			var param = new Dictionary<string, string>();
			param["shop_category_code"] = shopCategoryCode.ToString ();
			loader.GetJSON ("/api/shops.json", param, (JsonData json) => {
				var shopItemVOs = BuildShopItemVOs (json);
				foreach (var shopItemVO in shopItemVOs) {
					// Writes each item code to the Unity log before the list is handed on.
					UnityEngine.Debug.Log(shopItemVO.item_code);
				}
				callback (shopItemVOs);
			});
		}

		public void Buy(int shopItemId, int shopCategoryCode, int itemCode, int buyCount, Action callback)
		{
			var param = new JsonData ();
			param ["shop_category_code"] = shopCategoryCode;
			param ["item_code"] = itemCode;
			param ["shop_item_id"] = shopItemId;
			// These parameters go as a JSON body, while Load sends its parameters as a string
			// dictionary.
			param ["buy_count"] = buyCount;
			
			loader.PostJSON ("/api/shops.json", param, (JsonData json) => {
				callback ();
			});
		}
		
		public void ExchangeSouls (Action callback)
		{
			loader.PostJSON ("/api/shops/exchange_souls.json", null, (JsonData json) => {
				callback ();
			});
		}
		
		public void ExchangeGoldCoins (Action callback)
		{
			loader.PostJSON ("/api/shops/exchange_gold_coins.json", null, (JsonData json) => {
				callback ();
			});
		}
		
		public void LoadPaidPowerShop (Action<List<PaidPowerShopVO>> callback)
		{
			loader.GetJSON ("/api/paid_shops.json", null, (JsonData json) => {
				callback (BuildPaidPowerShopVOs (json));
			});
		}
		
		public void BuyPaidPowerShopItem (int paidPowerShopCode, Action callback)
		{
			var param = new JsonData ();
			param ["paid_shop_code"] = paidPowerShopCode;
			
			loader.PostJSON ("/api/paid_shops/buy.json", param, (JsonData json) => {
				callback ();
			});
		}
		
		List<ShopItemVO> BuildShopItemVOs(JsonData json){
			List<ShopItemVO> results = new List<ShopItemVO>();
			for (var i = 0; i < json.Count; i++) {
				var shopItemVO = new ShopItemVO();
				json2vo(shopItemVO, json[i]);
				results.Add(shopItemVO);
			}
			return results;
		}
		
		List<PaidPowerShopVO> BuildPaidPowerShopVOs(JsonData json){
			List<PaidPowerShopVO> results = new List<PaidPowerShopVO>();
			for (var i = 0; i < json.Count; i++) {
				var paidPowerShopVO = BuildPaidPowerShopVO(json [i]);
				results.Add(paidPowerShopVO);
			}
			return results;
		}
		
		PaidPowerShopVO BuildPaidPowerShopVO(JsonData json)
		{
			var paidPowerShopVO = new PaidPowerShopVO ();
			json2vo(paidPowerShopVO, json);
			var itemsJson = json ["pack_items"];
			var itemArr = new List<ItemVO>();
			for (var i = 0; i < itemsJson.Count; i++) {
				var item = BuildItemVO ((itemsJson [i]));
				// Each pack item's num is set from that entry's quantity field after BuildItemVO
				// runs.
				item.num = (int)itemsJson[i]["quantity"];
				// end_at is read from the pack, not the item, and is set only when non-null.
				var endAt = json ["end_at"];
				if (endAt != null) {
					paidPowerShopVO.end_at = DateTime.Parse (endAt.ToString ());
				}
				itemArr.Add(item);
			}
			paidPowerShopVO.pack_items = itemArr;
			return paidPowerShopVO;
		}
	}
}
