/*
 * Lists packs bought with paid points. Initialize shows the current balance, requests the pack
 * list from the shop proxy and, when the list arrives, builds one card per pack or shows the empty
 * text. Clicking a card opens a PurchasePackConfirmWindow; confirming buys the pack, subtracts its
 * price from the local balance, reports success and rebuilds the list through UpdateShop, which
 * runs Initialize again.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
    public class PaidPowerShopWindow : WindowBase
    {
        [SerializeField] GameObject _itemPackPrefab;
        [SerializeField] Transform _itemPackContent;
        [SerializeField] GameObject _purchasePackConfirmWindowPrefab;
        [SerializeField] GridLayoutGroup _itemPackContentLayout;
        [SerializeField] GameObject _noPacksTextGO;
        [SerializeField] Text _paidPowerNumText;

        List<PaidPowerShopVO> _packList;

        /// <summary>
        /// Holds the cards created by Initialize; UpdateShop uses it to remove them before a
        /// rebuild.
        /// </summary>
        List<ItemPackListItem> _paymentPackItemList = new List<ItemPackListItem>();

        public void Initialize()
        {
            //有償徳政件数の所持数を更新
            _paidPowerNumText.text = string.Format("{0:#,0}", App.core.playerVO.paid_point) + "個";

            // Hidden first so that a rebuild starts from the non-empty state.
            _noPacksTextGO.SetActiveEx(false);

            App.proxy.shopProxy.LoadPaidPowerShop((packList) =>
            {
                _packList = packList;
                if(_packList.Count == 0)
                {
                    _noPacksTextGO.SetActiveEx(true);
                }
                else
                {
                    int itemCnt = 0;
                    foreach (var vo in _packList)
                    {
                        var packItem = Instantiate(_itemPackPrefab).GetComponent<ItemPackListItem>();
                        packItem.SetData(vo, () => {
                            OpenConfirmWindow(vo);
                        });
                        packItem.transform.SetParent(_itemPackContent,false);
                        _paymentPackItemList.Add(packItem);
                        itemCnt++;
                    }
                    // When there are at most constraintCount cards, e.g. 3 or fewer with a
                    // constraint of 3, the content's minimum height drops to 0.
                    if(itemCnt < _itemPackContentLayout.constraintCount + 1)
                    {
                        _itemPackContent.GetComponent<LayoutElement>().minHeight = 0;
                    }
                }
            });
        }

        /// <summary>
        /// 購入確認画面を生成
        /// </summary>
        public void OpenConfirmWindow(PaidPowerShopVO vo)
        {
            var purchasePackConfirmWindow = Instantiate(_purchasePackConfirmWindowPrefab).GetComponent<PurchasePackConfirmWindow>();
            purchasePackConfirmWindow.Initialize(vo, () => { OnClickDecideButton(vo); });
            WindowManager.OpenWithModal(purchasePackConfirmWindow);
        }
           

        public void OnClickCancelButton()
        {
            AnimationClose();
        }

        void OnClickDecideButton(PaidPowerShopVO vo)
        {
            App.proxy.shopProxy.BuyPaidPowerShopItem(vo.code, () =>
            {
                // The balance is reduced locally after the server reports success, so Initialize,
                // reached through UpdateShop, shows the new amount.
                App.core.playerVO.paid_point -= vo.price;
                var confirmWindow = ConfirmWindow.Build("購入完了", vo.name + "を購入しました。\n<color=red>※商品は贈り物に送られています</color>", null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow);
                UpdateShop();
            });
        }

        public void UpdateShop()
        {
            foreach (var paidPowerShopListItem in _paymentPackItemList)
            {
                // DestroyImmediate removes the cards from the content at once, before Initialize
                // starts adding the new ones.
                DestroyImmediate(paidPowerShopListItem.gameObject);
            }
            _paymentPackItemList.Clear();
            Initialize();
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Each card's Dispose releases its icon load and destroys the card; children without
            // an ItemPackListItem are left for the window's own destruction.
            foreach (Transform item in _itemPackContent)
            {
                var listItem = item.GetComponent<ItemPackListItem>();
                if (listItem != null)
                {
                    listItem.Dispose();
                }
            }

            Destroy(gameObject);
        }
    }
}
