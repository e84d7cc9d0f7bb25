using System.Collections.Generic;
using UnityEngine;
using Jalriren.Core;
using Jalriren.SceneController;

namespace Scenes.Event
{
    /// <summary>
    /// The Tanabata event window: the boss of the current reward step with the affection gathered
    /// for it, and the whole reward ladder.
    /// </summary>
    public class TanabataWindow : WindowBase
    {
        // コンポーネント

        [SerializeField]
        private ExchangeBattle _exchangeBattle;

        [SerializeField]
        private TanabataProgressInfo _progressInfo;

        /// <summary>
        /// The ladder in order; vote_event_status counts the steps already cleared.
        /// </summary>
        [SerializeField]
        private List<TanabataRewardVO> _rewards = new List<TanabataRewardVO>();

        //　初期化　//////////////////////////

        public void Initialize()
        {
            _progressInfo.Initialize(_rewards);

            if (_rewards.Count == 0)
            {
                return;
            }

            App.proxy.tanabataProxy.GetAffectionNum((num) =>
            {
                // Once every step is cleared the last one stays on show, stamped as done.
                int status = App.core.playerVO.vote_event_status;
                bool isEndReward = status >= _rewards.Count;
                var reward = isEndReward ? _rewards[_rewards.Count - 1] : _rewards[status];
                _exchangeBattle.Initialize(reward, num, Initialize, isEndReward);
            });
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
