/*
 * A real-money shop product that grants add_charge_point paid currency and add_free_point bonus
 * currency. It can also carry items or daily delivery over subscribable_days, and its purchases
 * are limited by maximum_count against current_count.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// 神霊石（課金）ショップの商品。pack_itemsのnumは個数。
	/// </summary>
	public class PaymentShopVO
	{
		public int code;
		public string name;
		public int price;					//円
		public int add_charge_point;		//有償分
		public int add_free_point;			//おまけ
		public int subscribable_days;		//0でなければ日数分毎日受け取るパック
		public int maximum_count;			//0なら無制限
		public int current_count;
		public bool campaign;
		public string android_product_id;
		public string icon_name;
		public DateTime end_at;				//未設定なら default(DateTime)
		public List<ItemVO> pack_items = new List<ItemVO>();

		/// <summary>
		/// Uses the same pack icon folder as PaidPowerShopVO, so both product types draw their
		/// icons from one place.
		/// </summary>
		public string icon_path { get { return AssetBundlePaths.pack_icon_path + icon_name; } }
	}
}
