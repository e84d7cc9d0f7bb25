/*
 * Builds the list of shop entrances and loads and caches item lists per category code. Initialize
 * must run first: it resets the cache, records the starting category and subscribes to that
 * category's currency count. CreateShopEntrance then makes one entrance for each shop master
 * available now and highlights the one that owns the starting category. Clicking a category calls
 * OpenShopInfo, which either shows cached items or loads them through the shop proxy. The cache
 * stores a time with each list, so a changed shop can be reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren;
using Jalriren.Core;
using Jalriren.VO;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
    public class ShopEntrances : MonoBehaviour
    {
        [SerializeField] private GameObject _shopEntrancePrefab;
        [SerializeField] private Transform      _shopEntranceParent;
        [SerializeField] private Button _categoriesBgButton;                // カテゴリ側の背景

        private List<ShopEntrance>                      _shopEntrances = new List<ShopEntrance>();
        /// <summary>
        /// カテゴリコード毎のショップアイテムのキャッシュ
        /// </summary>
        private Dictionary<int,ItemCache>                      _shopItemsCache;
        //　現在表示しているカテゴリコード
        private int                                            _currentCategoryCode;
        /// <summary>
        /// 初期化時点で表示している、通貨アイテムの所持数を購読
        /// </summary>
        private IDisposable                                    _currencyItemNumSubscription;

        /// <summary>
        /// Supplied by the owner and called with an item list and its category to render them.
        /// </summary>
        private Action<List<ShopItemVO>, ShopCategoryMasterVO> _viewShopItems;

        // 両替窓口が解放されているか
        private Action<int> _checkExchange;
        // イベント専用ショップの開放
        private Action<int> _eventCheck;
        

        public int      currentCategoryCode { get { return _currentCategoryCode; } }

        public void Initialize(int currentCategoryCode, Action<int> setCurrentItemNum, Action<List<ShopItemVO>,ShopCategoryMasterVO> viewShopItems, Action<int> checkExchange, Action<int> eventcheck = null)
        {
            // Each Initialize discards every previously cached item list.
            _shopItemsCache = new Dictionary<int, ItemCache>();
            // Disposing first stops a repeated Initialize from leaving two observers feeding
            // setCurrentItemNum.
            if (_currencyItemNumSubscription != null)
            {
                _currencyItemNumSubscription.Dispose();
                _currencyItemNumSubscription = null;
            }
            _currentCategoryCode = currentCategoryCode;

            _checkExchange = checkExchange;

            _eventCheck = eventcheck;

            
            // Assumes the code exists, since the result is used without a check.
            var shopCategoryMaster = ShopCategoryMasterVO.FindByCode(_currentCategoryCode);
            var itemMaster = shopCategoryMaster.currencyItemMaster;
            // ここで売っているアイテムの所持数変化を購読登録
            _currencyItemNumSubscription = itemMaster.ObserveEveryValueChanged(a => a.have_num).Subscribe(setCurrentItemNum);
            
            _viewShopItems = viewShopItems;
        }

        public void CreateShopEntrance(Action<ShopMasterVO> setRefreshTime)
        {
            // ShopEntranceの初期化
            ResetShopEntrance();
            // 背景のボタンを非表示
            _categoriesBgButton.gameObject.SetActive(false);
            
            //　今閲覧可能なショップマスター一覧を取る
            var shopMasters = App.core.shopMasterDic.Values.Where(a => a.IsAvailable(App.Now)).ToList();
            // positionの昇順に並び変える
            shopMasters = shopMasters.OrderBy(a => a.position).ToList();
            
            // shopEntranceを作る
            foreach (var shopMaster in shopMasters)
            {
                // Creates one entrance per shop master available at the current time, in ascending
                // position order.
                var go = Instantiate(_shopEntrancePrefab).GetComponent<ShopEntrance>();
                // The deselect callback ignores its argument and uses the captured shopMaster
                // instead.
                go.Initialize(shopMaster, _categoriesBgButton,setRefreshTime, (a)=> CloseOtherCategories(shopMaster), (a)=> OpenShopInfo(a));
                go.transform.SetParent(_shopEntranceParent, false);
                _shopEntrances.Add(go);
            }

            {
                // 初期化時に表示しているショップマスターのセレクト状況を変更
                var initCategory = ShopCategoryMasterVO.FindByCode(_currentCategoryCode);
                // Highlights the entrance of the shop that owns the starting category and closes
                // the others.
                var initShopMaster = initCategory.FindShopMaster();
                CloseOtherCategories(initShopMaster);
            }
        }

        /// <summary>
        /// 対象のnew shop selectedを非表示にする
        /// </summary>
        /// <param name="select_item"></param>
        public void CloseOtherCategories(ShopMasterVO select_item)
        {
            foreach (var item in _shopEntrances)
            {
                // Entrances are matched by shop code. Others lose the cursor, close their menu and
                // get their total count back.
                if (item.GetShopMasterVO().code != select_item.code)
                {
                    item.SetSelectCursor(false);
                    item.CloseCategories();
                    item.ResetCurrencyItemNum();
                }
                else
                {
                    item.SetSelectCursor(true);
                }
            }
        }
        /// <summary>
        /// カテゴリ背景がクリックされた際の処理
        /// </summary>
        public void OnClickCategoriesBgButton()
        {
            // カテゴリ背景を非表示
            _categoriesBgButton.gameObject.SetActive(false);
            // カテゴリを全て閉じる
            foreach (var item in _shopEntrances)
            {
                // Only the menus are hidden; the selection cursors stay as they are.
                item.CloseCategories();
            }
        }
        
        /// <summary>
        /// ShopItemのCacheを掃除する
        /// </summary>
        public void ClearCache()
        {
            _shopItemsCache.Clear();
        }
        
        /// <summary>
        /// ShopItemをCacheする
        /// </summary>
        public void AddCache(int currentCategoryCode, List<ShopItemVO> shopItemVOs)
        {  
            // cache登録時間と共に、shopItemを保存しておく
            var itemCache = new ItemCache();
            itemCache.cacheTime = App.Now;
            itemCache.shopItemVOs = shopItemVOs;
            // An existing entry for the code is replaced, which also resets its cacheTime.
            if (_shopItemsCache.ContainsKey(currentCategoryCode))
            {
                _shopItemsCache.Remove(currentCategoryCode);
            }
            _shopItemsCache.Add(currentCategoryCode, itemCache);
        }
        
        /// <summary>
        /// Cahceされたshop itemを取得する
        /// </summary>
        public void GetCache(int currentCategoryCode, Action<List<ShopItemVO>> callback)
        {
            // キャッシュがあるかどうか
            if (_shopItemsCache.ContainsKey(currentCategoryCode))
            {
                // A hit returns the cached list whatever its age. A miss loads the list, caches it
                // and then calls the callback.
                callback(_shopItemsCache[currentCategoryCode].shopItemVOs);
            }
            else
            {
                // アイテムテーブルを読み込む
                App.proxy.shopProxy.Load(currentCategoryCode, (shopItemVOs) =>
                {
                    AddCache(currentCategoryCode, shopItemVOs);
                    
                    callback(shopItemVOs);
                });
            }
        }
        
        /// <summary>
        /// 店舗の詳細を開く
        /// </summary>
        public void OpenShopInfo(ShopCategoryMasterVO category)
        {
            // 両替窓口が開催中かどうか
            if (_checkExchange != null)
            {
                // The owner's checks run with the category before any items are loaded.
                _checkExchange(category.code);
            }
            
            // 期間限定アイテムショップが解放されているかどうか
            if (_eventCheck != null)
            {
                _eventCheck(category.currency_item_code);
            }

            // 閲覧対象のキャッシュが存在しているかどうか
            if (!_shopItemsCache.ContainsKey(category.code))
            {
                // アイテムテーブルを読み込む
                App.proxy.shopProxy.Load(category.code, (shopItemVOs) =>
                {
                    // shopItemの表示
                    if (_currentCategoryCode == category.code)
                        _viewShopItems(shopItemVOs, category);
                    // The list is cached even when the view was skipped, so the next open of this
                    // category is a cache hit. The view is skipped when _currentCategoryCode
                    // already names a different category by the time the load returns.
                    var itemCache = new ItemCache();
                    itemCache.cacheTime = App.Now;
                    itemCache.shopItemVOs = shopItemVOs;

                    _shopItemsCache.Add(category.code, itemCache);
                });
            }
            else
            {
                // A cached category that is already current is not rendered again.
                if (_currentCategoryCode != category.code) // 今のカテゴリと一緒かどうか
                {
                    // ショップが更新されているかどうか
                    if (category.FindShopMaster().IsUpdated(_shopItemsCache[category.code].cacheTime))
                    {
                        // アイテムテーブルを読み込む
                        App.proxy.shopProxy.Load(category.code, (shopItemVOs) =>
                        {
                            // shopItemの表示
                            if (_currentCategoryCode == category.code)
                                _viewShopItems(shopItemVOs, category);
                            // Updates the existing cache entry in place.
                            _shopItemsCache[category.code].cacheTime = App.Now;
                            _shopItemsCache[category.code].shopItemVOs = shopItemVOs;
                        });
                    }
                    else
                    {
                        // キャッシュの表示
                        _viewShopItems(_shopItemsCache[category.code].shopItemVOs, category);
                    }

                }
            }

            // Set synchronously, before any load callback runs, so those callbacks compare against
            // the latest selection.
            _currentCategoryCode = category.code;
        }
        
        
        /// <summary>
        /// ShopEntranceを掃除する
        /// </summary>
        private void ResetShopEntrance()
        {
            // Each entrance's subscription is disposed before its object is destroyed.
            foreach (var item in _shopEntrances)
            {
                item.DisposeSubscription();
                Destroy(item.gameObject);
            }
            _shopEntrances.Clear();
        }

        public void Dispose()
        {
            // Destroy takes effect at the end of the frame, so the entrances can still dispose
            // their subscriptions in ResetShopEntrance just after.
            foreach (Transform child in _shopEntranceParent)
            {
                Destroy(child.gameObject);
            }
            ResetShopEntrance();
        }

        public class ItemCache
        {
            /// <summary>
            /// Passed to ShopMasterVO.IsUpdated in OpenShopInfo to decide whether the cached list
            /// must be reloaded.
            /// </summary>
            public DateTime cacheTime;
            public List<ShopItemVO> shopItemVOs;
        }
    }
}
