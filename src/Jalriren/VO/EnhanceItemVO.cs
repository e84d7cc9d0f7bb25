/*
 * Item paired with area and raid code lists, copyable from another instance.
 */
using System;
using System.Collections.Generic;

namespace Jalriren.VO
{
	[Serializable]
	public class EnhanceItemVO
	{

		public ItemVO itemVO;

		public List<int> area_codes;

        public List<int> raid_codes;

        public void copyFrom(EnhanceItemVO a_vo)
        {
            // Reuses an existing itemVO; the lists are rebuilt so later edits to the source lists
            // don't leak here.
            if (itemVO == null) itemVO = new ItemVO();
            itemVO.copyFrom(a_vo.itemVO);
            area_codes = new List<int>(a_vo.area_codes);
            raid_codes = new List<int>(a_vo.raid_codes);
        }
    }
}
