/*
 * Shows one shop category's items as a scrollable list, handles buying from it, and prompts the
 * player when the shop's next restock time arrives. The owner calls Initialize first to supply the
 * refresh and voice callbacks, then ViewShopItems and SetRefreshTime when a category is opened.
 * Each item's buy callback opens a confirmation window, and that window's result runs Buy, which
 * sends the purchase request. On success, Buy adjusts local balances and inventory and calls the
 * refresh callback. Update counts down the seconds set by SetNextRefleshSec and shows a one-time
 * notice when the countdown reaches zero.
 */
using System;
using System.Collections.Generic;
using Jalriren;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Gacha;
using Scenes.Shared;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;
using App = Jalriren.Core.App;

namespace Scenes.Shop
{
    public class ShopCabinet : MonoBehaviour
    {
        /// <summary>
        /// Update only fires when the countdown lies strictly between this value and zero. Once the
        /// countdown is at or below it, the per-frame subtraction keeps it below, so no notice can
        /// fire.
        /// </summary>
        private const float IGNORE_UPDATE_REFLESH_SEC = -100; // 更新をしないようにするマイナス値

        [SerializeField] private Transform       _shopItemParent;                 // ショップアイテムのキャッシュ達
        [SerializeField] private ItemIcon        _currencyItemIcon;               // 通貨アイテムのアイコン
        [SerializeField] private Text            _shopTitleText;                  // ショップの名前テキスト
        [SerializeField] private Text            _refreshTime;                    // リフレッシュ時刻
        [SerializeField] private Text            _currencyItemNum;                // 通貨アイテムの個数テキスト
        [SerializeField] private GameObject      _isNoneShopItemText;             // 取り扱っているショップアイテムがない
        [SerializeField] private GameObject      _keyRingStatusWindowPrefab;      // キーリングのステータスウィンドウプレハブ
        [SerializeField] private GameObject      _avatarInfoWindowPrefab;         // キャラクター情報ウィンドウプレハブ
        [SerializeField] private GameObject      _shopitemPrefab;                 // ショップアイテムのプレハブ
        [SerializeField] private GameObject      _buyWindowPrefab;                // 購入するウィンドウのプレハブ

        private WindowBase _buyWindowModal;                                         // 購入するウィンドウ

        /// <summary>
        /// Starts at the sentinel, so no notice appears until SetRefreshTime sets a positive count.
        /// </summary>
        private float _nextUpdateSec = IGNORE_UPDATE_REFLESH_SEC;                   // コールバックをonに更新するまで残り何秒か

        /// <summary>
        /// Filled by ViewShopItems and emptied by ClearShopItems, so only the current category's
        /// items stay alive.
        /// </summary>
        private List<ShopItem> _shopItems = new List<ShopItem>();

        private Action<bool>        _refreshShop;                                   // ショップを更新する
        private Action              _playBuyVoice;                                  // 購入時のボイスを再生する

        /// <summary>
        /// At most one currency subscription is live. ViewShopItems replaces it and Dispose
        /// releases it.
        /// </summary>
        private IDisposable _currencyItemNumTextSubscription;

        /// <summary>
        /// Must run before any purchase completes, because Buy invokes both callbacks without a
        /// null check. Update does check _refreshShop before using it.
        /// </summary>
        public void Initialize(Action<bool> refreshShop, Action playBuyVoice)
        {
            _refreshShop      = refreshShop;
            _playBuyVoice     = playBuyVoice;
        }

        /// <summary>
        /// ショップアイテムのキャビネットに置かれるアイテムを表示する
        /// </summary>
        /// <param name="shopItemVOs"></param>
        /// <param name="category"></param>
        public void ViewShopItems(List<ShopItemVO> shopItemVOs, ShopCategoryMasterVO category)
        {
            // すでにあるアイテムを掃除
            ClearShopItems();
            // キャビネットを一番上に戻す
            (_shopItemParent as RectTransform).anchoredPosition=Vector2.zero;
            // 取り扱いアイテムがない場合のテキストを非表示
            _isNoneShopItemText.SetActive(false);
            
            // 取り扱いアイテムがない場合
            if (shopItemVOs.Count <= 0)
            {
                // 取り扱いアイテムが1つも無い事を示すテキスト表示を表示
                if (_isNoneShopItemText != null)
                {
                    _isNoneShopItemText.SetActive(true);    
                }
                
            }
            else // 取り扱いアイテムが１つ以上あった場合
            {
                // Each item's buy callback captures its own VO and the category, so a tap opens
                // the confirmation for that item. The info callback is shared by all items.
                foreach (ShopItemVO itemVO in shopItemVOs)
                {
                    // ショップアイテムの生成
                    var shopItemGo = Instantiate(_shopitemPrefab).GetComponent<ShopItem>();
                    // ショップアイテムの情報を入れ込む
                    shopItemGo.Initialize(itemVO, category, () => OpenBuyWindow(category, itemVO),OpenItemInfoWindow);
                    // ショップアイテムの親を決定
                    shopItemGo.transform.SetParent(_shopItemParent,false);
                    // 後で掃除できるようにaddしておく
                    _shopItems.Add(shopItemGo);
                }
            }
            
            // 通貨アイテムの値が変更された時に更新するメソッドに、変更を購読する
            if (_currencyItemNumTextSubscription != null)
            {
                // Dropping the previous subscription keeps an earlier category's currency from
                // writing into the same text after a category switch.
                _currencyItemNumTextSubscription.Dispose();
                _currencyItemNumTextSubscription = null;
            }
            // ObserveEveryValueChanged checks have_num every frame and pushes the current value at
            // once, so the text is filled immediately and then follows later changes.
            _currencyItemNumTextSubscription = App.core.itemMasters[category.currency_item_code].ObserveEveryValueChanged(a => a.have_num).Subscribe(SetCurrencyItemNumText);
            // 通貨アイテムのアイコンをセット
            _currencyItemIcon.SetItemIcon(App.core.itemMasters[category.currency_item_code]);
            // ショップ名テキストをセット
            _shopTitleText.text = GetShopName(category);
        }


        /// <summary>
        /// ショップ名を返す
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        private string GetShopName(ShopCategoryMasterVO category)
        {
            string shopName;
            // カテゴリーに独自の名前があるかどうか
            if (category.name != null && !category.name.Equals(string.Empty))
            {
                shopName = category.name;
            }
            else
            {
                // Used only when the category's own name is null or empty.
                shopName = category.FindShopMaster().name;
            }
            return shopName;
        }

        /// <summary>
        /// アイテム用のウィンドウを表示
        /// </summary>
        /// <param name="itemMasterVO"></param>
        public void OpenItemInfoWindow(ItemMasterVO itemMasterVO)
        {
            // Only these two kinds open a window; any other kind is ignored.
            switch (itemMasterVO.kind)
            {
                case 1:
                    // 鍵用のキャラクター詳細ウィンドウ
                    var keyringInfo = Instantiate(_keyRingStatusWindowPrefab).GetComponent<KeyRingStatusWindow>();
                    keyringInfo.Initialize(itemMasterVO.kind_code);
                    WindowManager.OpenWithModal(keyringInfo);
                    
                    break;
                case 130: // キャラクター情報ウィンドウを開く
                    var info = Instantiate(_avatarInfoWindowPrefab).GetComponent<AvatarInfoWindow>(); // アバターの情報ウィンドウを表示
                    WindowManager.OpenWithModal(info);
                    // Looks up the avatar by the item's kind_code. Unlike the key-ring branch, the
                    // window is opened before it is initialized.
                    info.Initialize(MasterVO.Instance.AvatarMasterDic[itemMasterVO.kind_code]);
                    
                    break;
                default:
                    break;
            }                        
        }

        /// <summary>
        /// 購入確認ダイアログを開く
        /// </summary>
        /// <param name="category"></param>
        /// <param name="item"></param>
        public void OpenBuyWindow(ShopCategoryMasterVO category, ShopItemVO item)
        {
            BuyConfirmationWindow window = Instantiate(_buyWindowPrefab).GetComponent<BuyConfirmationWindow>();
            ItemMasterVO currencyItemIconMasterVO = App.core.itemMasters[category.currency_item_code];
            // The window reports (level, num), and the lambda reorders them into Buy's item_num
            // and avatarLevel parameters.
            window.Initialize(currencyItemIconMasterVO, item, (level,num) => Buy(category, item, num, level));
            // Kept so Update can tell that a buy window was opened, and close every window when
            // the restock time arrives.
            _buyWindowModal = window;
            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// 商品を購入し、手持ちのアイテムを増加、他の対象アイテムも減らす
        /// </summary>
        private void Buy(ShopCategoryMasterVO category, ShopItemVO item, int item_num, int avatarLevel)
        {
            // Looked up before the request, so the completion message can use the bought item's
            // name and kind.
            var itemMasterVO = App.core.itemMasters[item.item_code];
            // 購入処理のリクエスト
            App.proxy.shopProxy.Buy(item.id, category.code, item.item_code, item_num,
                () =>
                {
                    // 購入処理のレスポンス
                    item.count += item_num;
                    // 売り切れかどうか
                    if (item.stock <= 0 && item.limit_count != 0)
                    {
                        // An item is marked sold out only when stock is at or below zero and
                        // limit_count is non-zero. A limit_count of 0 never marks it sold out.
                        item.SoldOut();
                    }

                    // ガシャコインを消費する
                    if (category.code == 201)
                    {
                        // The cost is the unit price times the count bought. For example, price 50
                        // with item_num 3 deducts 150.
                        App.core.playerVO.money -= item.price * item_num;
                    }
                    // ガチャポイントを消費
                    else if (category.code == 101)
                    {
                        App.core.playerVO.point -= item.price * item_num;
                        // The same total that is taken from points is also reported to the
                        // AppsFlyer tracker as shop spending.
                        AppsFlyerManager.Instance.trackSpentingPower(AppsFlyerManager.SpentPowerType.Shop, item.price * item_num);
                    }
                    else // 他の品目を消費する場合
                    {
                        // 消費処理
                        App.proxy.inventoryProxy.ReduceItem(category.currency_item_code, item.price * item_num);
                    }

                    // アイテム増加処理
                    App.proxy.inventoryProxy.AddItemVO(item.item_code, item.quantity * item_num);
                    // viewShopItemsで上に戻ってしまうので、位置を保持するようにする
                    Vector2 current = _shopItemParent.GetRectTransform().anchoredPosition;
                    
                    _refreshShop(false);
                    
                    // The offset saved before the refresh is written back right after the refresh
                    // call returns.
                    _shopItemParent.GetRectTransform().anchoredPosition = current;
                    _playBuyVoice();
                    

                    string message = string.Empty;
                    // アバターのレベルアップの場合はメッセージも変更する
                    if (itemMasterVO.kind == 130 && avatarLevel != 0)
                    {
                        // For example, avatarLevel 4 produces a message saying the level rose from
                        // 4 to 5.
                        message =
                            $"{itemMasterVO.name}×{item.quantity}を購入しました。\n{itemMasterVO.name}のレベルが{avatarLevel}から{avatarLevel + 1}に上がりました。";
                    }
                    else
                    {
                        // Shows the per-purchase quantity and the count bought separately. For
                        // example, quantity 10 with item_num 2 reads "×10を2個購入しました".
                        message = itemMasterVO.name + "×" + item.quantity + "を" +
                                  item_num + "個購入しました";
                    }
                    
                    // 購入完了のダイアログを表示
                    WindowManager.OpenWithModal(ConfirmWindow.Build("確認", message
                        , null
                        , "閉じる"));
                });
        }

        /// <summary>
        /// リフレッシュ時刻の設定
        /// </summary>
        /// <param name="select_item"></param>
        public void SetRefreshTime(ShopMasterVO select_item)
        {
            
            // 商品の更新時刻が設定されているかどうかチェック
            if (select_item.update_times.Count > 0)
            {
                // Builds the current time as an HHMM-style integer so it can be compared with the
                // configured times. For example, 9:05 becomes "9" + "05" = 905, and "09:30" later
                // becomes 930.
                DateTime today = App.Now;
                string hour_temporal = string.Empty;
                hour_temporal = today.Minute.ToString();
                // Minutes under 10 get a leading zero, so 9:05 gives 905 rather than 95.
                if ((int) today.Minute / 10 <= 0)
                {
                    hour_temporal = "0" + hour_temporal;
                }

                int now_time = int.Parse(today.Hour + hour_temporal);
                // 現在時刻から見て、次の更新時刻を探す
                foreach (string times in select_item.update_times)
                {
                    // The first listed entry later than now is chosen, so the list order decides
                    // the result. An entry equal to the current minute is skipped.
                    string[] times_arr = times.Split(':');
                    int select_time = int.Parse(times_arr[0] + times_arr[1]);
                    if (now_time < select_time)
                    {
                        // SetNextRefleshSec turns the chosen time into seconds from now. For
                        // example, at 9:05 with "09:30", the countdown becomes 1500 seconds.
                        SetNextRefleshSec(times);
                        _refreshTime.text = times;
                        return;
                    }
                }
                // 見つからなかったら、最初の更新時刻
                SetNextRefleshSec(select_item.update_times[0]);
                // When no entry is later than now, the first entry is used, and SetNextRefleshSec
                // moves it to tomorrow. For example, at 23:50 with "06:00", the countdown becomes
                // 22200 seconds.
                _refreshTime.text = select_item.update_times[0];
            }
            else
            {
                // With no configured times, the countdown is disabled and the label shows "なし".
                _nextUpdateSec = IGNORE_UPDATE_REFLESH_SEC;
                _refreshTime.text = "なし";
            }
        }

        /// <summary>
        /// 次までの時間を管理
        /// </summary>
        private void Update()
        {
            // 更新開始時間までのカウントを更新
            _nextUpdateSec -= Time.deltaTime;
            // コールバックが存在しているかどうか
            if (_refreshShop != null
                // ショップの更新時刻を超えているかどうか
                && IGNORE_UPDATE_REFLESH_SEC < _nextUpdateSec && _nextUpdateSec < 0f)
            {
                // 購入ウィンドウを表示していたら全て抹消
                if (_buyWindowModal != null)
                {
                    // Closes every open window, not only the buy window, before the notice is
                    // shown.
                    WindowManager.CloseAllWindow();
                }
                ConfirmWindow window = ConfirmWindow.Build("確認", "商品の更新時刻になりました", () => _refreshShop(true), "閉じる");
                // The countdown is reset before the notice opens, so the notice appears once per
                // countdown.
                _nextUpdateSec =IGNORE_UPDATE_REFLESH_SEC;
                WindowManager.OpenWithModal(window);

            }
        }

        /// <summary>
        /// 次の更新時刻を計算して、現在時刻から外す
        /// </summary>
        /// <param name="nextUpdateTime"></param>
        public void SetNextRefleshSec(string nextUpdateTime)
        {
            // 時刻を分割
            var timeArr = nextUpdateTime.Split(':');
            // 設定された更新時刻を決める
            var refleshTime = new DateTime(App.Now.Year, App.Now.Month, App.Now.Day, int.Parse(timeArr[0]), int.Parse(timeArr[1]), 00);
            // 現在時刻が設定された更新時刻を過ぎていたら、次の日の更新時刻にする
            if (refleshTime.CompareTo(App.Now) <= 0)
            {
                // １日分足す
                refleshTime = refleshTime.AddDays(1);
            }
            // 更新時刻までの時間を保持しておく
            _nextUpdateSec = (float) refleshTime.Subtract(App.Now).TotalSeconds;
        }

        /// <summary>
        /// 通貨アイテムの所持数を反映する
        /// </summary>
        /// <param name="num"></param>
        public void SetCurrencyItemNumText(int num)
        {
            // Unity's overloaded null check is true after the component is destroyed, so a late
            // value from the subscription does not touch a destroyed Text.
            if (this != null)
            {
                // "#,0" adds group separators and prints at least one digit. For example, 1234567
                // shows "1,234,567" and 0 shows "0".
                _currencyItemNum.text = $"{num:#,0}";
            }
        }

        /// <summary>
        /// キャビネット上にあるアイテムを掃除する
        /// </summary>
        private void ClearShopItems()
        {
            foreach (var item in _shopItems)
            {
                // Destroys each instantiated item, and the list is then cleared so the next
                // rebuild starts empty.
                Destroy(item.gameObject);
            }
            _shopItems.Clear();
        }

        public void Dispose()
        {
            // Expects ViewShopItems to have run at least once, since the subscription is created
            // there.
            _currencyItemNumTextSubscription.Dispose();
            _currencyItemNumTextSubscription = null;
        }

    }
}
