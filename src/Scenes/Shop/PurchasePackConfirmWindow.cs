/*
 * Confirms buying one paid pack. It shows the prompt and price, widens itself when the prompt is
 * too long, and lists the items in the pack. Deciding closes the window and then runs the callback
 * given by the shop window; cancelling only closes it.
 */
using System;
using Jalriren.SceneController;
using Jalriren.VO;
using App = Jalriren.Core.App;

using UnityEngine;
using Scenes.Shared;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;

namespace Scenes.Shop
{
    public class PurchasePackConfirmWindow : WindowBase
    {
        [SerializeField] GameObject _itemListPrefab;
        [SerializeField] Transform _content;
        [SerializeField] Text _confirmText;
        [SerializeField] Text _paidPowerNumText;

        Action _callback;

        int DEFAULT_WIDTH = 579;
        int PADDING_WIDTH = 80;

        public void Initialize(PaidPowerShopVO paidPowerShopVO, Action callback)
        {
            _callback = callback;
            _confirmText.text = paidPowerShopVO.name + "を購入しますか？";
            // The width grows only past the default: a preferredWidth of 550 plus 80 padding gives
            // 630, which is wider than 579, so the window becomes 630 wide; shorter text keeps the
            // prefab width.
            if (DEFAULT_WIDTH < (_confirmText.preferredWidth + PADDING_WIDTH))
            {
                gameObject.GetRectTransform().sizeDelta = new Vector2(_confirmText.preferredWidth + PADDING_WIDTH, gameObject.GetRectTransform().sizeDelta.y);
            }

            _paidPowerNumText.text = string.Format("{0:#,0}", paidPowerShopVO.price);

            foreach (var item in paidPowerShopVO.pack_items)
            {
                var listItem = Instantiate(_itemListPrefab).GetComponent<PaymentConfirmListItem>();
                listItem.gameObject.SetActive(true);
                listItem.transform.SetParent(_content);
                listItem.Initialize(item);
            }
        }

        public void OnClickDecideButton()
        {
            AnimationClose();
            // The callback starts the purchase in the shop window.
            _callback();
        }

        public void OnClickCancelButton()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
