/*
 * Fills a popup from the top ranking entry, using its kind_code to find the enemy unit master. It
 * keeps a callback that runs from Dispose rather than from the close button.
 */
namespace Scenes.Event
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Jalriren.VO;
    using Jalriren.SceneController;
    using Scenes.Shared;

    /// <summary>
    /// Login popup of the ranking event showing the current leader; closing it carries the login
    /// chain on.
    /// </summary>
    public class SpiritRankingTopThreeWindow : WindowBase
    {
        [SerializeField] Text _nameText = default;
        [SerializeField] EnemyUnitIcon _enemyUnitIcon = default;
        [SerializeField] Text _itemNumText = default;
        Action _callback;

        public void Initialize(VoteRankingVO topRankingVO, Action callback)
        {
            _callback = callback;

            // kind_code names the enemy unit whose name and face are shown.
            var enemyUnitVO = MasterVO.Instance.EnemyUnitMasterDic[topRankingVO.kind_code];
            _nameText.text = enemyUnitVO.name;
            _enemyUnitIcon.Initialize(enemyUnitVO);
            _itemNumText.text = topRankingVO.vote.ToString() + "個";
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            // The callback is cleared after it runs, so a second Dispose cannot run it again.
            if (_callback != null)
            {
                _callback();
                _callback = null;
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
