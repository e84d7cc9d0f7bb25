using System.Collections.Generic;
using UnityEngine;
using Jalriren.UI;
using Jalriren.VO;

namespace Scenes.UnitMenu.UnitsList
{
    /// <summary>
    /// Grid of unit icons; every cell has the same inspector-set size.
    /// </summary>
    public class UnitsListScrollView : TableViewController<UnitsListItemVO>
    {
        [SerializeField] private float _cellWidthAtIndex = 128;
        [SerializeField] private float _cellHeightAtIndex = 128;

        /// <summary>
        /// Every cell made so far, in the order they were made.
        /// </summary>
        [HideInInspector]
        public List<UnitsListItem> _unitsItemList = new List<UnitsListItem>();

        public void Init(List<UnitsListItemVO> vos, bool fixPos = true)
        {
            tableData = vos;
            UpdateContents(fixPos);
        }

        public void AddUnitsItemList(UnitsListItem listItem)
        {
            _unitsItemList.Add(listItem);
        }

        /// <summary>
        /// Redraws the cells with new data without moving the scroll, unlike Init.
        /// </summary>
        public void UpdateTable(List<UnitsListItemVO> vos)
        {
            if (vos != null)
            {
                tableData = vos;
            }
            UpdateCells();
        }

        /// <summary>
        /// Puts a changed unit in place of the entry with the same id and redraws.
        /// </summary>
        public void UpdateTableData(UnitVO unitVO)
        {
            foreach (var vo in tableData)
            {
                if (vo.unitVO.id == unitVO.id)
                {
                    vo.unitVO = unitVO;
                }
            }
            UpdateCells();
        }

        /// <summary>
        /// Marks only the entry with this unit's id as selected and redraws.
        /// </summary>
        public void UpdateTableDataIsSelected(UnitVO unitVO)
        {
            foreach (var vo in tableData)
            {
                vo.isSelected = unitVO != null && vo.unitVO.id == unitVO.id;
            }
            UpdateCells();
        }

        /// <summary>
        /// Scrolls to the entry with this unit's id; a unit not in the list leaves the position
        /// unchanged.
        /// </summary>
        public void SetScrollPos(UnitVO unitVO, List<UnitsListItemVO> list = null)
        {
            if (list != null)
            {
                tableData = list;
            }

            var item = unitVO == null ? null : tableData.Find(a => a.unitVO.id == unitVO.id);
            if (item != null)
            {
                SetScrollPos(item, true);
            }
            else
            {
                UpdateCells();
            }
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
