/*
 * Rebuilds a list with one row per reward step in rewardList order, passing each row its index so
 * it can mark itself against the player's progress.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalriren.Core;
using Jalriren.Proxy;

namespace Scenes.Event
{
    public class TanabataProgressInfo : MonoBehaviour
    {
        // コンポーネント

        [SerializeField]
        private GameObject _rewardListItem;

        [SerializeField]
        private Transform _contenParent;

        // 初期化　///////////////////////

        public void Initialize(List<TanabataRewardVO> rewardList)
        {
            // Old rows are destroyed first so repeated calls do not stack rows.
            if (_contenParent.childCount > 0)
            {
                _contenParent.DestroyAllChild();
            }

            for (int i = 0; i < rewardList.Count; i++)
            {
                var reward = rewardList[i];
                var item = Instantiate(_rewardListItem, _contenParent).GetComponent<TanabataRewardListItem>();
                item.Initialize(i, reward);
            }
        }
    }
}
