/*
 * Shows shared progress toward the Christmas rewards. Initialize takes the total count and passes
 * it, along with the fixed reward table, to ProgressInfo. The banner opens a description window,
 * and the shop button loads the shop scene and then closes this window.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalriren.Core;
namespace Scenes.Event
{
    public class XmasInfoWindow : Jalriren.SceneController.WindowBase
    {
        /// <summary>
        /// Fourteen reward tiers, ordered by their first constructor argument from smallest to
        /// largest.
        /// </summary>
        private List<EventRewardVO> _rewards = new List<EventRewardVO>
        {
            new EventRewardVO(10000, 2, 50),
            new EventRewardVO(30000, 23087, 1),
            new EventRewardVO(50000, 3, 150),
            new EventRewardVO(75000, 23088, 1),
            new EventRewardVO(100000, 109, 3),
            new EventRewardVO(200000, 23089, 1),
            new EventRewardVO(450000, 9001, 20),
            new EventRewardVO(700000, 3, 150),
            new EventRewardVO(1000000, 130949, 1),
            new EventRewardVO(1200000, 23090, 1),
            new EventRewardVO(1400000, 9102, 1),
            new EventRewardVO(1600000, 50014, 1),
            new EventRewardVO(1800000, 92, 20),
            new EventRewardVO(2000000, 12101, 1)
        };

        [SerializeField] private ProgressInfo _allProgressInfo;
        [SerializeField] private GameObject _descWindow;
        private int _allNum;
        
        public void Initialize(int allNum)
        {
            _allNum = allNum;
            _allProgressInfo.Initialize(_allNum, _rewards);
        }

        public void OnClickBanner()
        {
            var window = Instantiate(_descWindow).GetComponent<EventDescWindow>();
            Jalriren.SceneController.WindowManager.OpenWithModal(window, true);
        }
        
        public void OnClickShop()
        {
            Jalriren.SceneController.ShopSceneController.Load();
            OnClickCloseButton();
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
