/*
 * Shop category master record with a cached currency item lookup, plus searches from a code to its
 * category and from a category to the shop that lists it.
 */
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using System;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO
{
    [Serializable]
    public class ShopCategoryMasterVO
    {
        public const int CATEGORY_POWER_CODE = 101;
        public const int CATEGORY_MONEY_CODE = 201;
        public const int CATEGORY_RAID_POINT_CODE = 971;
        public const int CATEGORY_KEYRING_POINT_CODE = 981;
        public const int CATEGORY_SOUL_POINT_CODE = 991;

        public int code;
        public string name;
        public string icon_name;
        public int currency_item_code;

        private ItemMasterVO _currencyItemMaster;

        public string asset_bundle_icon_path { get { return AssetBundlePaths.shop_icon_path + icon_name; } }
        public ItemMasterVO currencyItemMaster
        {
            get
            {
                // Looks up the currency item once and keeps it, so a later change to
                // currency_item_code is not reflected; a code missing from itemMasters throws.
                return this._currencyItemMaster = this._currencyItemMaster ?? App.core.itemMasters[this.currency_item_code];
            }
        }

        /// <summary>
        /// Searches the categories of every shop in MasterVO.Instance and returns null when none
        /// has the code.
        /// </summary>
        public static ShopCategoryMasterVO FindByCode(int code) {
            var shops = MasterVO.Instance.ShopMasterVOs;
            var categories = shops.SelectMany(a => a.categories);
            return categories.FirstOrDefault(a => a.code == code);
        }

        public ShopMasterVO FindShopMaster() {
            // Matches this exact instance in App.core.shopMasterDic and yields null when no shop
            // lists it.
            return App.core.shopMasterDic.FirstOrDefault(x => x.Value.categories.Contains(this)).Value;
        }
    }
}
