/*
 * Shows a vote ranking with the first entry as the current top unit, giving its name, face icon
 * and vote count, and passes the rest to the scroll view. An empty list hides the top panel and
 * shows the nothing-to-show object instead.
 */
namespace Scenes.Event
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections.Generic;
    using Jalriren.VO;
    using Scenes.Shared;

    public class SpiritRanking : MonoBehaviour
    {
        [SerializeField] SpiritRankingScrollView _scrollView;
        [SerializeField] Text _topShikihimeNameText;
        [SerializeField] EnemyUnitIcon _topEnemyUnitFaceIcon;
        [SerializeField] Text _topItemNumText;
        [SerializeField] GameObject _currentTop;
        [SerializeField] GameObject _nothingText;

        public void Initialize(List<VoteRankingVO> vos)
        {
            if (vos.Count != 0)
            {
                _currentTop.SetActive(true);
                _nothingText.SetActive(false);

                var enemyUnitVo = MasterVO.Instance.EnemyUnitMasterDic[vos[0].kind_code];

                _topShikihimeNameText.text = enemyUnitVo.name;
                _topItemNumText.text = vos[0].vote.ToString() + "個";
                _topEnemyUnitFaceIcon.Initialize(enemyUnitVo);
                // This removes the top entry from the caller's own list, so the scroll view starts
                // at second place. For example, with three entries, two reach the scroll view.
                vos.RemoveAt(0);
                _scrollView.Init(vos, true);
            }
            else
            {
                _currentTop.SetActive(false);
                _nothingText.SetActive(true);
            }
        }
    }
}
