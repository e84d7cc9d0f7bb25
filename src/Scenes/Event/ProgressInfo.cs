using System.Collections.Generic;
using UnityEngine;

namespace Scenes.Event
{
    /// <summary>
    /// Lists the community reward ladder against the current total; each row is measured from the
    /// border of the row before it.
    /// </summary>
    public class ProgressInfo : MonoBehaviour
    {
        // コンポーネント

        [SerializeField]
        private GameObject _rewardListItem;

        [SerializeField]
        private Transform _contenParent;

        // 初期化　///////////////////////

        public void Initialize(int allNum, List<EventRewardVO> rewardList)
        {
            if (_contenParent.childCount > 0)
            {
                _contenParent.DestroyAllChild();
            }

            int beforeBorderNum = 0;
            foreach (var reward in rewardList)
            {
                var item = Instantiate(_rewardListItem, _contenParent).GetComponent<XmasRewardListItem>();
                item.Initialize(allNum, beforeBorderNum, reward);
                beforeBorderNum = reward.borderNum;
            }
        }
    }
}
