/*
 * Shows an item's icon by its code. The icon stays fully transparent while its texture loads
 * asynchronously and becomes opaque when the texture arrives. A HarmonicMove component is added
 * with frequency 0.5.
 */
using Jalriren.Core;
using Jalriren.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.WorldMap
{
    public class ClearRewardIcon : MonoBehaviour
    {
        [SerializeField]
        RawImage _icon;

        public void Initialize(int itemCode)
        {
            var itemMaster = App.core.itemMasters[itemCode];
			_icon.color = new Color(_icon.color.r, _icon.color.g, _icon.color.b, 0f);
			SceneLoader.Instance.LoadAssetBundleAsync(itemMaster.asset_bundle_icon_path, asset =>
            {
                _icon.texture = (Texture2D) asset;
				_icon.color = new Color(_icon.color.r, _icon.color.g, _icon.color.b, 1f);
            });

            var harmonicMove = gameObject.AddComponent<HarmonicMove>();
            harmonicMove.SetFrequency(0.5f);
        }
    }
}
