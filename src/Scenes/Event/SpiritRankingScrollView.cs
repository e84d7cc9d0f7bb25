/*
 * Two parts of one ranking list. The view hands a list of VoteRankingVO to the shared table view
 * and gives every row the same inspector-set size. Each row cell fills itself from one entry by
 * looking up the enemy unit master named by kind_code.
 */
namespace Scenes.Event
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Jalriren.VO;
    using Scenes.Shared;

    /// <summary>
    /// Ranking rows below the leader, every cell the same inspector-set size.
    /// </summary>
    public class SpiritRankingScrollView : Jalriren.UI.TableViewController<VoteRankingVO>
    {
        [SerializeField] float _cellWidthAtIndex = 880f;
        [SerializeField] float _cellHeightAtIndex = 40f;

        public void Init(List<VoteRankingVO> vos, bool fixPos = true)
        {
            // Replaces the whole list and redraws it; fixPos is passed through to UpdateContents
            // unchanged.
            tableData = vos;
            UpdateContents(fixPos);
        }

        protected override float CellWidthAtIndex(int index)
        {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index)
        {
            return _cellHeightAtIndex;
        }
    }

    /// <summary>
    /// One ranking row: rank, spirit and the medals it has been given.
    /// </summary>
    public class SpiritRankingListItem : Jalriren.UI.TableViewCell<VoteRankingVO>
    {
        [SerializeField] Text _rankText = default;
        [SerializeField] Text _name = default;
        [SerializeField] EnemyUnitIcon _unitFaceIcon = default;
        [SerializeField] Text _itemNumText = default;

        public override void UpdateContent(VoteRankingVO vo)
        {
            // The row's name and face come from this enemy master, while rank and vote come from
            // the entry itself.
            var enemyUnitVO = MasterVO.Instance.EnemyUnitMasterDic[vo.kind_code];
            _rankText.text = vo.rank + "位";
            _name.text = enemyUnitVO.name;
            _unitFaceIcon.Initialize(enemyUnitVO);
            _itemNumText.text = vo.vote + "個";
        }
    }
}
