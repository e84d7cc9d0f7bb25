/*
 * A pack sold for the amount in price, with its purchase limit tracked by maximum_count against
 * current_count and a list of the items it contains.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// 神霊石で買うアイテムパック。pack_itemsのnumは個数。
	/// </summary>
	public class PaidPowerShopVO
	{
		public int code;
		public string name;
		public int price;				//神霊石
		public int maximum_count;		//0なら無制限
		public int current_count;
		public string icon_name;
		public DateTime end_at;			//未設定なら default(DateTime)
		public List<ItemVO> pack_items = new List<ItemVO>();

		/// <summary>
		/// Appends icon_name to the shared pack icon folder, so a null icon_name yields only the
		/// folder path.
		/// </summary>
		public string icon_path { get { return AssetBundlePaths.pack_icon_path + icon_name; } }
	}
}
