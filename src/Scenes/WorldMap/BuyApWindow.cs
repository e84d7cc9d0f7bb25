/*
 * Confirmation window for restoring AP by spending points, with a way through to the payment shop.
 * Initialze fills the texts from the player and game info in App.core and stores the caller's
 * callback. The yes button calls paymentShopProxy.BuyAP and does everything else inside its
 * completion callback. Dispose destroys the window's GameObject after the base cleanup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.Core;
using Scenes.Shared;
using Jalriren.UI;

namespace Scenes.WorldMap
{
  public class BuyApWindow : WindowBase
  {
    [SerializeField] Text _nowApText;
    [SerializeField] Text _nowPowerText;
    [SerializeField] Text _payPowerText;
    [SerializeField] Text _rewardApText;
    [SerializeField] GameObject _paymentShopWindowPrefab;
    private Action _onClickYesCallBack;

    public void Initialze(Action onClickYesCallBack)
    {
      _nowApText.text = App.core.playerVO.ap + "／" + App.core.playerVO.max_ap;     // 所持AP／最大AP
      _nowPowerText.text = App.core.playerVO.point.ToString();    // 所持神霊石
      _onClickYesCallBack = onClickYesCallBack;
      _payPowerText.text = "神霊石を" +  App.core.gameInfoVO.paid_ap_power + "個使用して";
      _rewardApText.text = "スタミナを" + App.core.gameInfoVO.paid_ap + "回復しますか？";
    }
    
    public void OnClickYesButton()
    {
      // Closing, the caller's callback and the result dialog all wait for the BuyAP completion
      // callback, so nothing changes on screen until the purchase call finishes. Initialze must
      // have set the callback before this button is pressed.
      App.proxy.paymentShopProxy.BuyAP(() =>
      {
        AnimationClose();
        _onClickYesCallBack();
        ConfirmWindow confirmWindow = ConfirmWindow.Build("確認", "神霊石でスタミナを回復しました", null, "閉じる");  
        WindowManager.OpenWithModal(confirmWindow);
      });      
    }

    public void OnClickNoButton()
    {
      AnimationClose();
    }

    protected override void Dispose()
    {
      base.Dispose();
      GameObject.Destroy(this.gameObject);
    }

    public void OnClickGoShop() {
      AnimationClose();

      PaymentShopAgeWindow paymentShopAgeWindow =  GameObject.Instantiate(_paymentShopWindowPrefab).GetComponent<PaymentShopAgeWindow>();
      // An ageType of -1 opens the age window modally first; any other value goes straight to its
      // buy window.
      if(SavableSingleton<AgeVerification>.Instance.ageType == -1) {
        WindowManager.OpenWithModal(paymentShopAgeWindow);
      } else {
        paymentShopAgeWindow.OpenPaymentShopBuyWindow();
      } 
    }


  }
  
}
