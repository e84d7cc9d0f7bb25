/*
 * Remembers the chosen sort type and ascending flag for the unit, key ring, region and revive unit
 * lists; every list starts descending.
 */
using UnityEngine;

using Jalriren.VO;


namespace Jalriren.Core {
	public class SortStatus : SavableSingleton<SortStatus> {
		public int unit_sort_type = 0;
		public bool unit_sort_is_ascending = false;
		public int keyRing_sort_type = 1;
		public bool keyRing_sort_is_ascending = false;
		public int region_sort_type = 0;
		public bool region_sort_is_ascending = false;

		public int revive_unit_sort_type = 0;
		public bool revive_unit_sort_is_ascending = false;
	}
}
