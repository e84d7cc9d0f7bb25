/*
 * Tower master row with an event flag, a revival item for event towers and an availability window.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// 塔のマスター。/api/towers.json で届く。
	/// </summary>
	public class TowerMasterVO
	{
		public int code;
		public bool is_event;
		public int revival_item_code;	//イベント塔の蘇生アイテム
		/// <summary>
		/// These defaults leave the window open on both sides unless values are assigned.
		/// </summary>
		public DateTime beginning_at = DateTime.MinValue;
		public DateTime end_at = DateTime.MaxValue;
	}
}
