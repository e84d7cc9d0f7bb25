/*
 * Displays one shop category tile. Its icon is loaded from an asset bundle, and only when that
 * load finishes is the icon shown, the owned currency amount filled in and the click handler
 * attached that opens the category's shop.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
    public class CategoryItem : MonoBehaviour
    {		
		[SerializeField] RawImage _image;
		[SerializeField] Button _button;
        [SerializeField] Text _currencyItemNum;

        public void Initialize(ShopCategoryMasterVO category, int ShopMasterCode, Action<ShopCategoryMasterVO> openShopInfo)
        {
            _image.enabled = false;
            SceneLoader.Instance.LoadAssetBundleAsync(category.asset_bundle_icon_path, (asset) =>
            {
                _image.texture = (Texture2D) asset;
                _image.enabled = true;
                _currencyItemNum.text = string.Format("{0:#,0}" , App.core.itemMasters[category.currency_item_code].have_num);	
                _button.onClick.AddListener(() => { openShopInfo(category); });
            });
        }
    }
}
