/*
 * One row in the production material list, shown either as an owned unit or as a required item
 * with held and needed counts. Each Initialize overload switches which icon is visible and sets
 * enoughPossession, which the detail screen combines across rows to enable production.
 * CreateParticle spawns the row's production effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Proxy;
using Scenes.Shared;

namespace Scenes.Produce {
    public class EmblemMaterialListItem : MonoBehaviour {
        [SerializeField]
        private UnitFaceIcon _unitFaceIcon = null;
        [SerializeField]
        private ItemIcon _itemIcon = null;
        [SerializeField]
        private RawImage _iconRawImage = null;
        [SerializeField]
        private GameObject _possessionInfoGO = null;
        [SerializeField]
        private Text _possessionText = null;
        [SerializeField]
        private GameObject _particlePrefab = null;

        /// <summary>
        /// Always true for a unit row; for an item row, true when the inventory total is at least
        /// the needed count.
        /// </summary>
        [HideInInspector]
        public bool enoughPossession = false;

        GameObject _particle = null;

        public void Initialize(EmblemProductItemMasterVO productItemMasterVO) {
            _itemIcon.SetItemIcon(productItemMasterVO.itemVO.master);
            _itemIcon.gameObject.SetActiveEx(true);
            _possessionInfoGO.gameObject.SetActiveEx(true);
            _unitFaceIcon.gameObject.SetActiveEx(false);

            // 表示文字    
            int totalNum = InventoryProxy.GetItemTotalNum(productItemMasterVO.itemVO.item_code);
            int needItemNum = productItemMasterVO.itemVO.num;
            bool enough = totalNum >= needItemNum;

            // Example: holding 2 of 5 shows the 2 in red rich text as 2/5 and leaves
            // enoughPossession false.
            string totalNumText = (enough == false) ? "<color=red>" + totalNum + "</color>" : totalNum.ToString();
            _possessionText.text = totalNumText + "/" + needItemNum;
            this.enoughPossession = enough;

            // The icon tint multiplier is 1.0 when enough and 0.6 when short.
            float colorFilter = enough ? 1.0f : 0.6f; 
            _iconRawImage.color = new Color(255f * colorFilter, 255f * colorFilter, 255f * colorFilter);
        }

        public void Initialize(UnitVO unitVO) {
            _unitFaceIcon.gameObject.SetActiveEx(true);
            _unitFaceIcon.Initialize(unitVO);
            _itemIcon.gameObject.SetActiveEx(false);
            _possessionInfoGO.SetActiveEx(false);
            this.enoughPossession = true;
        }

        public GameObject CreateParticle() {
            // Parented to this row and placed on its anchor; only the latest particle is kept in
            // _particle.
            _particle = Instantiate(_particlePrefab);
            _particle.transform.SetParent(this.transform);
            _particle.GetRectTransform().anchoredPosition = Vector3.zero;
            return _particle;
        }
    }
}
