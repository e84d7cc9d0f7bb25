/*
 * Asks the player to confirm buying a shop pack and runs the given callback if they accept.
 * Initialize sizes the window, fills in the name and price, sets the paid and bonus stone lines,
 * and adds one PaymentConfirmListItem per pack item. Initialize must run before the decide button
 * is pressed, because it is what sets _callback.
 */
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class PaymentPackConfirmWindow : WindowBase
    {
        [SerializeField]
        private GameObject _itemListPrefab;

        [SerializeField]
        private PaymentConfirmListItem _itemListPower;

        [SerializeField]
        private PaymentConfirmListItem _itemListPowerOmake;

        [SerializeField]
        private Transform _content;

        [SerializeField]
        private Text _confirmText;

        [SerializeField]
        private Text _paymentMoneyNumText;

        [SerializeField]
        private GameObject _monthlyDescText;

        private System.Action _callback;

        /// <summary>
        /// Pixel sizes for the layout. The window widens when the title plus padding is wider than
        /// DEFAULT_WIDTH, and subscription packs add EXPAND_HEIGHT to the height.
        /// </summary>
        private int DEFAULT_WIDTH = 579;
        private int PADDING_WIDTH = 80;

        private int DEFAULT_HEIGHT = 536;
        private int EXPAND_HEIGHT = 40;

        public void Initialize(PaymentShopVO paymentShopVO, System.Action callback)
        {
            _callback = callback;
            if (0 != paymentShopVO.subscribable_days)
            {
                _monthlyDescText.SetActive(true);
                // The height is set from DEFAULT_HEIGHT rather than from the current height, so
                // subscription windows become 576 high.
                gameObject.GetRectTransform().sizeDelta = new Vector2(gameObject.GetRectTransform().sizeDelta.x, DEFAULT_HEIGHT + EXPAND_HEIGHT);
            }
            _confirmText.text = paymentShopVO.name + "を購入しますか？";
            // This step reads the current height, so it keeps the height set above. Text 550 wide
            // needs 630, which is more than 579, so the width becomes 630. Text 400 wide needs
            // 480, so the width is unchanged.
            if (DEFAULT_WIDTH < _confirmText.preferredWidth + PADDING_WIDTH)
            {
                var currentRect = gameObject.GetRectTransform().sizeDelta;
                gameObject.GetRectTransform().sizeDelta = new Vector2(_confirmText.preferredWidth + PADDING_WIDTH, currentRect.y);
            }
            _paymentMoneyNumText.text = string.Format("{0:#,0}", paymentShopVO.price) + "円";
            // A stone line whose amount is zero is hidden instead of showing ×0.
            if (0 != paymentShopVO.add_charge_point)
            {
                _itemListPower.SetPowerText(paymentShopVO.add_charge_point, false);
            }
            else
            {
                _itemListPower.gameObject.SetActive(false);
            }
            if (0 != paymentShopVO.add_free_point)
            {
                _itemListPowerOmake.SetPowerText(paymentShopVO.add_free_point, true);
            }
            else
            {
                _itemListPowerOmake.gameObject.SetActive(false);
            }
            foreach (ItemVO itemVO in paymentShopVO.pack_items)
            {
                PaymentConfirmListItem paymentConfirmListItem = Instantiate(_itemListPrefab).GetComponent<PaymentConfirmListItem>();
                // Each copy is activated and then filled, and the subscription day count is passed
                // on so each line shows its per-day prefix.
                paymentConfirmListItem.gameObject.SetActive(true);
                paymentConfirmListItem.transform.SetParent(_content);
                paymentConfirmListItem.Initialize(itemVO, paymentShopVO.subscribable_days);
            }
        }

        /// <summary>
        /// The window starts closing before the purchase callback runs.
        /// </summary>
        public void OnClickDecideButton()
        {
            AnimationClose(null);
            _callback();
        }

        public void OnClickCancelButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
