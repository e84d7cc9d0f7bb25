/*
 * Fills one row of a shop pack with an item's icon, name and count; PaymentPackItem creates one of
 * these rows per bundled item.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.PaymentShop
{
    public class PackItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage _icon;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _numText;

        public void SetData(ItemVO itemVO, int subscribable_days = 0)
        {
            string path = itemVO.master.asset_bundle_icon_path;
            // Items of kind 1 take their icon from the key ring master entry looked up by
            // kind_code, not from the item master's own icon path.
            if (itemVO.master.kind == 1)
            {
                path = App.core.keyRingMasterDic[itemVO.master.kind_code].asset_bundle_keyring_path;
            }
            SceneLoader.Instance.LoadAssetBundleAsync(path, delegate (Object asset)
            {
                _icon.texture = (Texture2D)asset;
            });
            _nameText.text = itemVO.master.name;
            // A non-zero subscribable_days shows a per-day amount: num 5 with 30 days gives "5 ×
            // 30" followed by the day suffix.
            _numText.text = (subscribable_days == 0) ? itemVO.num.ToString() : (itemVO.num.ToString() + " × " + subscribable_days + "日");
        }
    }
}
