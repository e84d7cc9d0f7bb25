/*
 * Per-player region progress whose properties look up the region master and, through it, the
 * required unit and item count.
 */
using Jalriren.Core;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO
{
	public class RegionVO
	{
        public int region_code;
        public int current_area_code;
        public int enterable_count;

        public RegionMasterVO master { get { return App.core.regionMasterDic[region_code]; } }
        public UnitVO unitVO { get { return App.core.unitVOs.FirstOrDefault(vo => vo.shikihime_code == master.required_shikihime_code); } }
        /// <summary>
        /// Uses the num of the first item whose master kind_code matches the required shikihime
        /// code, or 0 if there is none.
        /// </summary>
        public int katagami_num { get { return App.core.items.FirstOrDefault(vo => vo.master.kind_code == master.required_shikihime_code)?.num ?? 0; } }
    }
}
