/*
 * Sets up one shop's entrance button in the shop list: its icon, its currency count and its
 * category menu. The icon stays hidden until its asset bundle loads. A shop with several
 * categories gets a toggleable menu whose entries open a category, and its count shows the sum of
 * all category currencies. A shop with one category opens that category directly from the button
 * and shows a live count. Clicks are handed to the owner's callbacks: setting the refresh time,
 * deselecting other entrances and opening the chosen category.
 */
using System;
using Jalriren;
using Jalriren.Core;
using Jalriren.VO;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
    public class ShopEntrance : MonoBehaviour
    {
        [SerializeField] private RawImage    _image;                   // ショップのアイコン画像 
        [SerializeField] private GameObject  _shopCategoriesItem;      // ショップのカテゴリアイテム
        [SerializeField] private Transform   _categoriesParentBack;    // カテゴリの親の背景
        [SerializeField] private Transform   _categoriesParent;        // カテゴリの親
        [SerializeField] private Button          _shopButton;              // ショップボタン
        [SerializeField] private Text        _currencyItemNumText;
        [SerializeField] private GameObject _cursorGO;

        private ShopMasterVO _shopMasterVO;
        private int          _totalCurrencyItemNum;

        private Button _categoriesBgButton;
        private IDisposable _currencyItemNumTextSubscription;

        /// <summary>
        /// 入り口のセット
        /// </summary>
        /// <param name="shopMasterVO"></param>
        public void Initialize(ShopMasterVO shopMasterVO,Button categoriesBgButton,Action<ShopMasterVO> setRefleshTime, Action<ShopMasterVO> closeOtherCategory, Action<ShopCategoryMasterVO> openShopInfo)
        {
            // テクスチャの更新をすると一瞬だけ見た目が変わってしまうので非表示にしておく
            _image.enabled = false;
            // Stored so both the category entries and the shop button can hide or show the shared
            // backdrop.
            _categoriesBgButton = categoriesBgButton;
            
            // 画像のダウンロード
            SceneLoader.Instance.LoadAssetBundleAsync(shopMasterVO.asset_bundle_icon_path,
                asset => {
                    // The loaded asset is cast to Texture2D before it is shown.
                    _image.texture = (Texture2D)asset;
                    _image.enabled = true;
                });

            // カテゴリが複数あるかどうか
            if (shopMasterVO.categories.Count > 1)
            {
                foreach (ShopCategoryMasterVO category in shopMasterVO.categories)
                {
                    // Creates one menu entry per category, and each entry's click handler receives
                    // the chosen category.
                    var shopCategoryItemGo = Instantiate(_shopCategoriesItem).GetComponent<CategoryItem>();
                    shopCategoryItemGo.Initialize(category, shopMasterVO.code, (a) =>
                    {
                        // カテゴリがクリックされた場合の処理
                        
                        // 期限のカウント開始
                        setRefleshTime(_shopMasterVO);
                        // 対象ではない部分の掃除
                        closeOtherCategory(_shopMasterVO);
                        // カテゴリ背景を閉じる
                        _categoriesBgButton.gameObject.SetActive(false);
                        // カテゴリーを閉じる
                        CloseCategories();

                        // 購入するアイテム一覧の表示
                        openShopInfo(a);
                        // カテゴリ毎の通貨の足し算が実施されているので元に戻しておく
                        _currencyItemNumText.text = $"{App.core.itemMasters[category.currency_item_code].have_num:#,0}";
                        
                        
                    });
                    // Takes the total once at Initialize and does not update it later. For
                    // example, two currencies held at 120 and 30 show "150".
                    _totalCurrencyItemNum += App.core.itemMasters[category.currency_item_code].have_num;
                    shopCategoryItemGo.transform.SetParent(_categoriesParent, false);
                }
                _currencyItemNumText.text = $"{_totalCurrencyItemNum:#,0}";
                _shopButton.onClick.AddListener(() =>
                {
                    // Toggles the category panel, and the backdrop follows the panel's new state.
                    _categoriesParentBack.gameObject.SetActive(!_categoriesParentBack.gameObject.activeSelf);
                    // 背景も表示するかどうか
                    _categoriesBgButton.gameObject.SetActive(_categoriesParentBack.gameObject.activeSelf);
                    // ショップボタンが押された時はカーソルを表示して、その他の情報は見えなくする
                    closeOtherCategory(_shopMasterVO);
                });
            }
            else if (shopMasterVO.categories.Count == 1)
            {
                // ショップボタンが押された時はカーソルを表示して、その他の情報は見えなくする
                _shopButton.onClick.AddListener(() =>
                {
                    // The handlers read _shopMasterVO when clicked, which is after Initialize has
                    // assigned it at its end.
                    _categoriesBgButton.gameObject.SetActive(false);
                    setRefleshTime(_shopMasterVO);
                    closeOtherCategory(_shopMasterVO);
                    // カテゴリを閉じる
                    CloseCategories();
                    openShopInfo(shopMasterVO.firstCategory);
                });
                
                // Here the total is just this one currency's count, kept for ResetCurrencyItemNum.
                // The text then follows have_num live through the subscription below.
                _totalCurrencyItemNum += App.core.itemMasters[shopMasterVO.firstCategory.currency_item_code].have_num;

                // 0:#,0は例え0でも0と表記する為0を渡しても,(カンマ)がつかない
                _currencyItemNumTextSubscription = App.core.itemMasters[shopMasterVO.firstCategory.currency_item_code].ObserveEveryValueChanged(a => a.have_num).Select(num => $"{num:#,0}").SubscribeToText(_currencyItemNumText);
            }
            // カテゴリを持っていないShopMasterもあるので、このタイミングでセット
            _shopMasterVO = shopMasterVO;
        }

        /// <summary>
        /// カテゴリを閉じる
        /// </summary>
        public void CloseCategories()
        {
            _categoriesParentBack.gameObject.SetActive(false);
        }
        /// <summary>
        /// Restores the snapshot total after a category click has replaced it with a single
        /// currency's count.
        /// </summary>
        public void ResetCurrencyItemNum()
        {
            _currencyItemNumText.text = $"{_totalCurrencyItemNum:#,0}";
        }

        public ShopMasterVO GetShopMasterVO()
        {
            return _shopMasterVO;
        }

        public void SetSelectCursor(bool active)
        {
            _cursorGO.SetActive(active);
        }

        /// <summary>
        /// Only the single-category path creates a subscription, so the null check covers the other
        /// cases.
        /// </summary>
        public void DisposeSubscription()
        {
            if (_currencyItemNumTextSubscription != null)
            {
                _currencyItemNumTextSubscription.Dispose();
                _currencyItemNumTextSubscription = null;
            }
        }
    }
}
