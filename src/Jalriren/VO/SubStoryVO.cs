/*
 * Server state of an entered sub-story: its code and the player's current area in it.
 */
using Jalriren.VO;

namespace Jalriren.VO
{
    public class SubStoryVO {
        public int sub_story_code;
        public int current_area_code;
    }
}
