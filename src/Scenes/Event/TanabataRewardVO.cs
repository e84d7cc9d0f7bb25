/*
 * A serializable record of one reward step: the enemy to defeat, the count needed, the reward item
 * code and how many items it gives.
 */
namespace Scenes.Event
{
    [System.Serializable]
    public class TanabataRewardVO
    {
        public int enemyCode;
        public int borderNum;
        public int rewardItemCode;
        public int itemNum;

        public TanabataRewardVO(int _enemyCode, int _borderNum, int _rewardItemCode, int _itemNum)
        {
            enemyCode = _enemyCode;
            borderNum = _borderNum;
            rewardItemCode = _rewardItemCode;
            itemNum = _itemNum;
        }
    }
}
