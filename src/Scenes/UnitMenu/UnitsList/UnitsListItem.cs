using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.UnitMenu.UnitsList
{
    /// <summary>
    /// Table cell showing one unit's face icon, tinted and captioned as its data asks.
    /// </summary>
    public class UnitsListItem : TableViewCell<UnitsListItemVO>
    {
        [SerializeField] private UnitsListScrollView _unitsListScrollView;
        [SerializeField] private UnitFaceIcon _unitFaceIcon;
        [SerializeField] private Text _overlayText;

        private UnitsListItemVO _unitsListItemVO;
        private bool _isFirst = true;

        /// <summary>
        /// The unit this cell shows now; cells are reused, so it changes as the list scrolls.
        /// </summary>
        public UnitVO unitVO
        {
            get { return _unitsListItemVO == null ? null : _unitsListItemVO.unitVO; }
        }

        public override void UpdateContent(UnitsListItemVO unitsListItemVO)
        {
            _unitsListItemVO = unitsListItemVO;

            // The cell registers with the scroll view once, on its first content.
            if (_isFirst && _unitsListScrollView != null)
            {
                _unitsListScrollView.AddUnitsItemList(this);
            }
            _isFirst = false;

            _unitFaceIcon.Initialize(unitsListItemVO.unitVO, (SortType)SavableSingleton<SortStatus>.Instance.unit_sort_type, OnClickUnit);
            _unitFaceIcon.SetIconColor(unitsListItemVO.color);

            if (_overlayText != null)
            {
                _overlayText.text = unitsListItemVO.overlayText;
                _overlayText.color = unitsListItemVO.overlayTextColor;
                _overlayText.gameObject.SetActive(!string.IsNullOrEmpty(unitsListItemVO.overlayText));
            }

            if (unitsListItemVO.isSelected && unitsListItemVO.onSelected != null)
            {
                unitsListItemVO.onSelected(gameObject);
            }
        }

        private void OnClickUnit(UnitVO clickedUnitVO)
        {
            if (_unitsListItemVO.onClick != null)
            {
                _unitsListItemVO.onClick(clickedUnitVO);
            }
        }
    }
}
