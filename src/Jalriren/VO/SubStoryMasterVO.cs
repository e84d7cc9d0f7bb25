/*
 * Master data for one sub-story: display texts, a banner image name resolved to an asset bundle
 * path, the menu sort position, a new flag and the unlock conditions.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using UniLinq;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
    [Serializable]
    public class SubStoryMasterVO
    {
        public int code;
        public string name;
        public string prologue;
        public string image_name;
        public int position;
		public bool is_new;
        public List<SubStoryConditionMasterVO> conditions;

        public string banner_image_path
        {
           get
			{ 
				return AssetBundlePaths.sub_story_banner_path + this.image_name;
			}
        }

		/// <summary>
		/// All returns true for an empty list, so a sub-story with no conditions counts as
		/// unlocked.
		/// </summary>
		public bool ConditionAllAchieved()
		{
             return conditions.All(condition => condition.IsAchieved());
		}
    }
}
