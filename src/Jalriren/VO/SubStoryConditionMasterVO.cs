/*
 * Master row for one unlock condition of a sub-story. IsAchieved checks it against the player's
 * current state by kind: area progress, summed unit power, or the number of units at or above an
 * enhancement level. Any other kind value yields false.
 */
using System;
using UniLinq;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.VO
{
    [Serializable]
    public class SubStoryConditionMasterVO {

		public enum KINDS {
			STORY_PROGRESS = 1,
			TOTAL_POWER = 2,
			ENHANCEMENT = 3,
		}

        public int code;
        public int sub_story_code;
        public string title;
        public int kind;
        public int require_area_code;
        public int require_total_power;
        public int require_enhancement_level;
        public int require_enhancement_count;
        public bool IsAchieved()
        {
            
			var isAchieved = false;

			switch (this.kind)
			{
				case (int)KINDS.STORY_PROGRESS:

					isAchieved = Core.App.core.playerVO.current_area_code >= this.require_area_code;
					break;

				case (int)KINDS.TOTAL_POWER:

					isAchieved = Core.App.core.unitVOs.Sum((a) => a.power) >= this.require_total_power;
					break;

				case (int)KINDS.ENHANCEMENT:

					// With level 5 and count 3, at least 3 units must have enhancement_level >= 5.
					var count = Core.App.core.unitVOs.Count((a) => a.enhancement_level >= this.require_enhancement_level);
					isAchieved = count >= this.require_enhancement_count;

					break;
			}
  

            return isAchieved;
        }
    }
}
