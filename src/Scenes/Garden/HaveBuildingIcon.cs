/*
 * A table cell for one owned garden object, showing its name, its icon and a count of
 * "available/owned", where available is owned minus placed. A dark overlay covers the cell when
 * every owned copy is placed. Clicks are forwarded to the onClick delegate carried by the cell's
 * data object.
 */
using System;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Garden {

    public class HaveBuildingIcon : TableViewCell<HaveBuildingIconVO>, IPointerClickHandler {

        [SerializeField]
        private GardenObjectIcon _icon;

        [SerializeField]
        private Text _numText;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Button _button;

        [SerializeField]
        private GameObject _blackLayer;

        HaveBuildingIconVO _haveBuildingIconVO;

        public override void UpdateContent(HaveBuildingIconVO haveBuildingIconVO) {
            this._haveBuildingIconVO = haveBuildingIconVO;
            this._nameText.text = haveBuildingIconVO.itemVO.master.name;
            // For example, 5 owned with 2 placed shows "3/5".
            this._numText.text = (haveBuildingIconVO.totalHaveNum - haveBuildingIconVO.setNum) + "/" + haveBuildingIconVO.totalHaveNum;
            this._icon.SetGardenObjectIcon(haveBuildingIconVO.itemVO.master);

            this._blackLayer.SetActive(this._haveBuildingIconVO.setNum == this._haveBuildingIconVO.totalHaveNum);
        }

        public void OnPointerClick(PointerEventData pointerEventData) {
            // The handler receives this cell's data object with the event, so one delegate can
            // serve every cell.
            this._haveBuildingIconVO.onClick(this._haveBuildingIconVO,pointerEventData);
        }
    }

    /// <summary>
    /// Data for one cell: setNum counts placed copies and totalHaveNum counts owned copies.
    /// </summary>
    public class HaveBuildingIconVO {
        public int haveObjectCode;
        public ItemVO itemVO;
        public int setNum;
        public int totalHaveNum;
        public Action< HaveBuildingIconVO, PointerEventData > onClick;
    }
}
