/*
 * Keeps a player's progress in one tower and derives from it the current region, through the area
 * and region masters in App.core, and whether units are dead by their recorded hp.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// プレイヤーの塔の進行状況。
	/// </summary>
	public class TowerVO
	{
		public int tower_code;
		public int current_area_code;
		public bool can_event_reset;
		public List<TowerUnitVO> units = new List<TowerUnitVO>();
		public List<TowerChestVO> chests = new List<TowerChestVO>();
		public DateTime last_revived_at = DateTime.MinValue;	//前回蘇生時刻

		/// <summary>
		/// 現在のエリアの地域。まだエリアがなければ塔の最初の地域。
		/// </summary>
		public RegionMasterVO LatestRegionMaster()
		{
			AreaMasterVO areaMasterVO;
			if (App.core.areaMasterDic.TryGetValue(current_area_code, out areaMasterVO)) {
				return App.core.regionMasterDic[areaMasterVO.region_code];
			}
			// The lowest region code of this tower is taken as its first region; First throws if
			// the tower has no region at all.
			return App.core.regionMasterDic.Values.Where(a => a.tower_code == tower_code).OrderBy(a => a.code).First();
		}

		/// <summary>HPが0のユニットか。塔の記録がなければ生きている。</summary>
		public bool isDeadUnit(int unit_id)
		{
			var linq = from a in units where a.unit_id == unit_id && a.hp <= 0 select a;
			return linq.FirstOrDefault() != null;
		}

		public bool isIncludeDeadUnit(List<int> ids)
		{
			// True if any listed unit has a record with hp at or below 0; an empty list gives
			// false.
			var linq = from a in units where ids.Contains(a.unit_id) && a.hp <= 0 select a;
			return linq.Count() > 0;
		}
	}
}
