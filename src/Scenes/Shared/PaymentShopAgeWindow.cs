/*
 * Lets the player pick an age bracket before buying, then opens the purchase window with that
 * bracket. Choosing a bracket swaps the selection group for the confirmation group, using alpha
 * and raycast blocking. Confirming saves the bracket to AgeVerification and opens
 * PaymentShopBuyWindow. OpenPaymentShopBuyWindow skips the choice and uses the saved bracket
 * instead.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using UnityEngine;

namespace Scenes.Shared
{
    public class PaymentShopAgeWindow : WindowBase
    {
        [SerializeField]
        private CanvasGroup _selectAgeGroup;

        [SerializeField]
        private CanvasGroup _confirmGroup;

        [SerializeField]
        private GameObject _paymentShopBuyWindowPrefab;

        private int _ageType;

        public void OnClickOpenBuyWindowButton()
        {
            AnimationClose(null);
            PaymentShopBuyWindow paymentShopBuyWindow = Instantiate(_paymentShopBuyWindowPrefab).GetComponent<PaymentShopBuyWindow>();
            // The bracket is saved before the buy window opens, so OpenPaymentShopBuyWindow can
            // reuse it later.
            SavableSingleton<AgeVerification>.Instance.ageType = _ageType;
            SavableSingleton<AgeVerification>.Instance.Save();
            WindowManager.OpenWithModal(paymentShopBuyWindow, true);
            paymentShopBuyWindow.Initialize(_ageType);
        }

        public void OnClickChildButton(int ageType)
        {
            _ageType = ageType;
            // Setting alpha to 0 only hides a group. Turning blocksRaycasts off is also needed so
            // the hidden group stops taking clicks.
            _selectAgeGroup.alpha = 0;
            _selectAgeGroup.blocksRaycasts = false;
            _confirmGroup.alpha = 1;
            _confirmGroup.blocksRaycasts = true;
        }

        public void OnClickCancelButton()
        {
            AnimationClose(null);
        }

        public void OpenPaymentShopBuyWindow()
        {
            PaymentShopBuyWindow paymentShopBuyWindow = Instantiate(_paymentShopBuyWindowPrefab).GetComponent<PaymentShopBuyWindow>();
            WindowManager.OpenWithModal(paymentShopBuyWindow, true);
            paymentShopBuyWindow.Initialize(SavableSingleton<AgeVerification>.Instance.ageType);
            // The window is destroyed directly instead of through AnimationClose, so it closes
            // with no animation.
            Destroy(gameObject);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
