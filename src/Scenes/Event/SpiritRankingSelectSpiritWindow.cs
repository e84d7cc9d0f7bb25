namespace Scenes.Event
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Jalriren.VO;
    using Jalriren.SceneController;

    /// <summary>
    /// Lists the spirits with the medals the player has given each; a row opens the send window.
    /// </summary>
    public class SpiritRankingSelectSpiritWindow : WindowBase
    {
        [SerializeField] SpiritRankingEnemyScrollView _scrollView = default;
        [SerializeField] GameObject _sendItemWindowPrefab = default;
        Dictionary<int, int> _myVoteDic = new Dictionary<int, int>();

        /// <summary>
        /// One row per spirit in the player's vote list, in the order the server gave.
        /// </summary>
        public void Initialize(List<VoteRankingVO> myVoteVOs)
        {
            _myVoteDic = myVoteVOs.ToDictionary(vo => vo.kind_code, vo => vo.vote);
            var enemyUnitVOs = myVoteVOs.Select(vo => MasterVO.Instance.EnemyUnitMasterDic[vo.kind_code]).ToList();
            _scrollView.Init(enemyUnitVOs);
        }

        /// <summary>
        /// A spirit missing from the vote list counts as zero.
        /// </summary>
        public int GetItemNum(int enemyUnitCode)
        {
            int num;
            return _myVoteDic.TryGetValue(enemyUnitCode, out num) ? num : 0;
        }

        public void OpenSendItemWindow(EnemyUnitMasterVO enemyUnitVO)
        {
            var window = Instantiate(_sendItemWindowPrefab).GetComponent<WindowBase>();
            WindowManager.OpenWithModal(window, true);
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
