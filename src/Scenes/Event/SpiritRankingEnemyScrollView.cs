/*
 * Table view of enemy units in which every cell has the same width and height. Both sizes come
 * from serialized fields, so each instance can set its own.
 */
namespace Scenes.Event
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Jalriren.VO;
    using Scenes.Shared;

    public class SpiritRankingEnemyScrollView : Jalriren.UI.TableViewController<EnemyUnitMasterVO>
    {
        [SerializeField] float _cellWidthAtIndex = 880f;
        [SerializeField] float _cellHeightAtIndex = 40f;

        /// <summary>
        /// 編成ユニットの敵情報を入れて初期化
        /// </summary>
        /// <param name="vos"></param>
        public void Init(List<EnemyUnitMasterVO> vos, bool fixPos = true)
        {
            // The data source is replaced before the refresh, and fixPos is passed straight on to
            // UpdateContents.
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
}
