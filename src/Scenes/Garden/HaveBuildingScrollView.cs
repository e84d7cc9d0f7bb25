/*
 * A table view of HaveBuildingIconVO cells with a fixed cell size, 138 by 138 by default and
 * editable in the inspector. Init replaces the data and rebuilds the contents, while UpdateCells
 * refreshes the existing cells with new data.
 */
using System.Collections.Generic;
using Jalriren.UI;
using UnityEngine;

namespace Scenes.Garden {

    public class HaveBuildingScrollView : TableViewController< HaveBuildingIconVO > {

        [SerializeField]
        private RectTransform _content;

        [SerializeField]
        float _cellWidthAtIndex = 138;

        [SerializeField]
        float _cellHeightAtIndex = 138;

        public void Init(List< HaveBuildingIconVO > vos, bool fixPos = true) {
            this.tableData = vos;

            UpdateContents(fixPos);

            // When the item count is at most constraintCount times raneNum, the content height is
            // set to 0.
            if( vos.Count <= (this.constraintCount * this.raneNum)  ){
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, 0f);
            }
        }

        public void UpdateCells(List<HaveBuildingIconVO> vos) {
            this.tableData = vos;

            UpdateCells();
        }

        protected override float CellWidthAtIndex(int index) {
            return _cellWidthAtIndex;
        }

        protected override float CellHeightAtIndex(int index) {
            return _cellHeightAtIndex;
        }
    }
}
