/*
 * Region master record whose derived properties resolve the required unit, the background asset
 * path and the tower floor through App.core.
 */
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using System;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO
{
    [Serializable]
	public class RegionMasterVO
    {
        public enum KIND
        {
            MAIN = 1,
            CHAR = 2,
            TOWER = 3,
            EVENT = 4,
            SUB_STORY = 5,
            NORMAL = MAIN, UNIT = CHAR, SUBSTORY = SUB_STORY,	// AreaMasterVOでの呼び名
        };
		public int code;
		public string name;
		public int kind;
		public int required_shikihime_code;
		public int required_item_code;
		public int required_item_num;
		public string image_name;
		public string description;
		public int shikihime_code;
		public bool last_chapter;
		public int required_power;
		public int tower_code;
		public int event_code;
        public int sub_story_code;

        /// <summary>
        /// Null when no unit in App.core.unitVOs has the required shikihime code.
        /// </summary>
        public UnitVO requiredUnitVO { get { return App.core.unitVOs.FirstOrDefault(vo => vo.shikihime_code == required_shikihime_code); } }
        public string bg_image_path { get { return AssetBundlePaths.map_bg_path + image_name; } }
        /// <summary>
        /// The floor is the 1-based position of this instance among regions with the same
        /// tower_code, in the order the dictionary yields them; an instance not held in the
        /// dictionary gets 0.
        /// </summary>
        public int towerFloor { get { return App.core.regionMasterDic.Values.Where(a => a.tower_code == tower_code).ToList().IndexOf(this) + 1; } }
	}
}
