/*
 * Feeds a list of present rows into the base table view and gives every row the same width and
 * height, set in the Inspector (700 by 120 unless changed there).
 */
using System.Collections.Generic;
using Jalriren.UI;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class PresentBoxScrollView : TableViewController<PresentListItemVO>
    {
        #region cell size
        [UnityEngine.SerializeField]
        float _cellWidthAtIndex = 700;
        [UnityEngine.SerializeField]
        float _cellHeightAtIndex = 120;
        #endregion

        /// <summary>
        /// Replaces the table data, then asks the base class to rebuild its cells, passing fixPos
        /// through unchanged.
        /// </summary>
        public void Init(List<PresentListItemVO> vos , bool fixPos = false)
        {
            // set cell data
            tableData = vos;

            UpdateContents(fixPos);
        }


        #region override
        protected override float CellWidthAtIndex(int index)
        {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index)
        {
            return _cellHeightAtIndex;
        }
        #endregion

    }
}
