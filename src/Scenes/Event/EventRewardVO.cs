using System.Collections.Generic;

namespace Scenes.Event
{
    /// <summary>
    /// One step of a community reward ladder: the total to reach and the items it gives.
    /// </summary>
    public class EventRewardVO
    {
        public int borderNum;
        public List<RewardItem> rewardItemList = new List<RewardItem>();

        public EventRewardVO(int _borderNum, int _itemCode, int _num)
        {
            borderNum = _borderNum;
            rewardItemList.Add(new RewardItem(_itemCode, _num));
        }

        public class RewardItem
        {
            public int itemCode;
            public int num;

            public RewardItem(int _itemCode, int _num)
            {
                itemCode = _itemCode;
                num = _num;
            }
        }
    }
}
