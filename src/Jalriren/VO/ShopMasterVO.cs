/*
 * Shop master row with a display window, categories of goods, and daily refresh times that decide
 * when cached contents are out of date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// ショップのマスター。カテゴリごとに商品が並ぶ。
	/// </summary>
	[Serializable]
	public class ShopMasterVO
	{
		public int code;
		public string name;
		public string icon_name;
		public int position;			//並び順
		public string beginning_at_str;
		public string end_at_str;
		public List<ShopCategoryMasterVO> categories;
		public List<string> update_times = new List<string>();	//商品の更新時刻 "HH:mm"

		public DateTime beginning_at
		{
			get { return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue; }
		}
		public DateTime end_at
		{
			get { return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue; }
		}
		public string asset_bundle_icon_path { get { return AssetBundlePaths.shop_icon_path + icon_name; } }
		/// <summary>カテゴリがなければ null</summary>
		public ShopCategoryMasterVO firstCategory { get { return categories.FirstOrDefault(); } }

		public bool IsAvailable(DateTime time)
		{
			// Inclusive at both ends, so the shop is open at exactly beginning_at and at exactly
			// end_at.
			return beginning_at <= time && time <= end_at;
		}

		/// <summary>
		/// cacheTimeより後、今までの間に更新時刻を過ぎたか。例: update_times ["05:00"] でcacheTimeが前日23:00、今が5:30なら true。
		/// </summary>
		public bool IsUpdated(DateTime cacheTime)
		{
			DateTime now = App.Now;
			foreach (string time in update_times)
			{
				string[] hm = time.Split(':');
				// Builds today's occurrence of the refresh time, and int.Parse throws on an entry
				// that is not in "HH:mm" form.
				DateTime lastUpdate = now.Date.AddHours(int.Parse(hm[0])).AddMinutes(int.Parse(hm[1]));
				if (lastUpdate > now)
				{
					// If the time has not come yet today, yesterday's occurrence is used, so
					// lastUpdate is the most recent refresh at or before now. For example, at 4:30
					// with "05:00", yesterday's 5:00 is used, and a cacheTime of 23:00 the day
					// before gives false.
					lastUpdate = lastUpdate.AddDays(-1);
				}
				if (lastUpdate > cacheTime)
				{
					// One passed refresh time is enough, and an empty update_times never reports
					// an update.
					return true;
				}
			}
			return false;
		}
	}
}
