/*
 * Lists paid products from the server and buys one through the Prime31 Google Play billing plugin.
 * Initialize loads the product list and builds one row per product, placing products without pack
 * items under the power content and the rest under the pack content. Choosing a row opens a
 * confirm window; confirming asks the server to prepare the payment with the stored age type, and
 * only a status 0 reply starts the store flow. The first purchase activates the billing object,
 * initializes the plugin and waits for an inventory query before buying. UpdateShop destroys the
 * rows and reruns Initialize.
 */
using System;
using UniLinq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;
using LitJson;
using Jalriren.VO;
using Scenes;
using Scenes.PaymentShop;

namespace Scenes.Shared
{
public class PaymentShopBuyWindow : WindowBase
{
		#region Singleton
		/// <summary>
		/// Searches under the App object for the spawned clone on every access; returns null while
		/// no such window exists.
		/// </summary>
		public static  PaymentShopBuyWindow Instance {
				get {
						GameObject go = App.Instance.gameObject.FindDeep ("PaymentShopBuyWindow(Clone)");
						if (go != null) {
								return	go.GetComponent<PaymentShopBuyWindow> ();
						} else {
								return null;							
						}
				}
		}
		#endregion

		[SerializeField] Transform _itemPackContent;
		[SerializeField] GameObject _paymentItemPackPrefab;
		[SerializeField] GridLayoutGroup _itemPackContentLayout;

		[SerializeField] GameObject _SCTLWindowPrefab;
		[SerializeField] GameObject _termsWindowPrefab;

		[SerializeField] GameObject	_paymentPowerItemPrefab;
		[SerializeField] Transform	_powerContent;

		[SerializeField] GameObject	_paymentPackConfirmWindowPrefab;

		[SerializeField] GameObject	_paymentShopAgeWindow;

		/// <summary>
		/// Age type sent with each payment preparation request.
		/// </summary>
		int	_ageType;
		List<PaymentPackItem>	_paymentPackItemList = new List<PaymentPackItem>();
		List<PaymentPowerItem>	_paymentPowerItemList = new List<PaymentPowerItem>();
		/// <summary>
		/// Replaced by each Load reply and handed to the billing listener before a purchase.
		/// </summary>
		List<PaymentShopVO>		_packList = new List<PaymentShopVO>();

    /// <summary>
    /// Set by the plugin's inventory events and polled by the purchase coroutine.
    /// </summary>
    enum InventoryStatus {
      None,
      Succeeded,
      Faild
    }
		InventoryStatus _inventoryStatus;

		public void Initialize (int ageType)
		{
				_ageType = ageType;
				App.proxy.paymentShopProxy.Load (delegate(List<PaymentShopVO> packList) {
						_packList = packList;
						int packNum = 0;
						foreach (PaymentShopVO vo in packList) {
								// A product with no pack items becomes a power row; every other
								// product becomes a pack row and is counted in packNum.
								if (vo.pack_items.Count == 0) {
										PaymentPowerItem item = Instantiate (_paymentPowerItemPrefab).GetComponent<PaymentPowerItem> ();
										item.SetData (vo, delegate {OpenConfirmWindow (vo);});
										item.transform.SetParent (_powerContent, false);
										_paymentPowerItemList.Add (item);
								} else {
										PaymentPackItem item = Instantiate (_paymentItemPackPrefab).GetComponent<PaymentPackItem> ();
										item.SetData (vo, delegate() {
												OpenConfirmWindow (vo);
										});
										item.transform.SetParent (_itemPackContent, false);
										_paymentPackItemList.Add (item);
										packNum++;
								}
						}

						// Example: with constraintCount 3, two packs give 2 < 4, so the pack area
						// drops its minimum height; four packs keep it.
						if (packNum < _itemPackContentLayout.constraintCount + 1) {
								_itemPackContent.GetComponent<LayoutElement> ().minHeight = 0.0f;
						}
				});
		}

		public void OpenConfirmWindow (PaymentShopVO vo)
		{
				PaymentPackConfirmWindow confirmWindow = Instantiate (_paymentPackConfirmWindowPrefab).GetComponent<PaymentPackConfirmWindow> ();
				confirmWindow.Initialize (vo, delegate {
						OnClickDecideButton (vo);
				});
				WindowManager.OpenWithModal (confirmWindow, true);
		}

		public void OnClickSCTLWindowButton ()
		{
				SCTLWindow window = Instantiate (_SCTLWindowPrefab).GetComponent<SCTLWindow> ();
				WindowManager.OpenWithModal (window, true);
		}

		public void OnClickTermsWindowButton ()
		{
				PaymentTermsWindow window = Instantiate (_termsWindowPrefab).GetComponent<PaymentTermsWindow> ();
				WindowManager.OpenWithModal (window, true);
		}

		public void OnClickCancelButton ()
		{
				AnimationClose (null);
		}

		/// <summary>
		/// Uses _packList as it stands when the server replies.
		/// </summary>
		void OnClickDecideButton (PaymentShopVO vo)
		{
				App.proxy.paymentShopProxy.PreparePayment (vo.code, _ageType, delegate(JsonData json) {
						OnPreparePayment (json, _packList, vo);
				});
		}

		public void OnClickAgeButton ()
		{
				PaymentShopAgeWindow window = Instantiate (_paymentShopAgeWindow).GetComponent<PaymentShopAgeWindow> ();
				// Closes this window before opening the age window.
				AnimationClose (null);
				WindowManager.OpenWithModal (window, true);
		}

		/// <summary>
		/// A reply without a status key, or with any status other than 101, 102 or 0, is logged and
		/// shown as a server error. 101 reports an age restriction, 102 a reached purchase limit,
		/// and 0 starts the purchase.
		/// </summary>
		void OnPreparePayment (JsonData json, List<PaymentShopVO> vos, PaymentShopVO vo)
		{
				if (json.Keys.Contains ("status") == false) {
						Debug.unityLogger.LogError ("PowerItem" ,"preparePayment result is error ");
						ConfirmWindow errorWindow = ConfirmWindow.Build ("エラー", "サーバからの応答が正しくありません。運営サポートに問い合わせてください。", null, "閉じる");
						WindowManager.OpenWithModal (errorWindow, true);
						return;
				}
				int status = (int)json ["status"];
				switch (status) {
				case 101:
						ConfirmWindow ageErrorWindow = ConfirmWindow.Build ("エラー", "年齢制限のため、このアイテムを購入できません。", null, "閉じる");
						WindowManager.OpenWithModal (ageErrorWindow, true);
						break;
				case 102:
						ConfirmWindow countErrorWindow = ConfirmWindow.Build ("エラー", "購入回数の上限を超えているため、このアイテムを購入できません。", null, "閉じる");
						WindowManager.OpenWithModal (countErrorWindow, true);
						break;
				case 0:
						StartPayment (vos, vo);
						break;
				default:
						Debug.unityLogger.LogError ("PowerItem", "status is error: " + status);
						ConfirmWindow errorWindow = ConfirmWindow.Build ("エラー", "サーバからの応答が正しくありません。運営サポートに問い合わせてください。", null, "閉じる");
						WindowManager.OpenWithModal (errorWindow, true);
						break;
				}

		}

		#region payment

		void StartPayment (List<PaymentShopVO> vos, PaymentShopVO vo)
		{
				StartCoroutine (InitAndStartForAndroid (vos, vo));
		}

		IEnumerator InitAndStartForAndroid(List<PaymentShopVO> vos, PaymentShopVO vo)
		{
				// Shows a connection modal; it is hidden here only when the inventory query fails.
				SceneLoader.Instance.ShowHTTPConnectionModal ("通信中");
				string key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

				GameObject InAppBillingGO = App.Instance.FindDeep ("InAppBilling");

				// The listener receives the full product list before any purchase.
				InAppBillingGO.GetComponent<Prime31.AppIABEventListener> ().SetPowerItemVOList (vos);
				// The billing object starts inactive, so this branch runs only for the first
				// purchase.
				if (!InAppBillingGO.activeSelf) {

						// Keeps the plugin's manager object across scene loads.
						DontDestroyOnLoad (Prime31.AbstractManager.getPrime31ManagerGameObject ());
						InAppBillingGO.SetActive (true);
						// Waits one frame after activating the billing object before initializing
						// the plugin.
						yield return null;
						Prime31.GoogleIAB.init (key);
						_inventoryStatus = InventoryStatus.None;
						// Subscribes to both inventory events, then polls every frame until a
						// handler sets the status.
						Prime31.GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
						Prime31.GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;

						while (_inventoryStatus == InventoryStatus.None) {
								yield return null;
						}

						// Unsubscribes so later queries no longer change the status.
						Prime31.GoogleIABManager.queryInventorySucceededEvent -= QueryInventorySucceededEvent;
						Prime31.GoogleIABManager.queryInventoryFailedEvent -= QueryInventoryFailedEvent;

						if (_inventoryStatus == InventoryStatus.Faild) {
								SceneLoader.Instance.HideHTTPConnectionModal ();
								yield break;
						}
				} else {
						// Later purchases query again but don't wait for the result before buying.
						Prime31.GoogleIAB.queryInventory (vos.Select (a => a.android_product_id).ToArray ());
				}
				
				StartPaymentForAndroid (vos, vo);
		}

		void QueryInventorySucceededEvent (List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> skus)
		{
				_inventoryStatus = InventoryStatus.Succeeded;
		}

		void QueryInventoryFailedEvent (string error)
		{
				_inventoryStatus = InventoryStatus.Faild;
		}


		void StartPaymentForAndroid (List<PaymentShopVO> vos, PaymentShopVO vo)
		{
				Debug.Log ("課金開始 name:" + vo.name + " productID:" + vo.android_product_id);
        // Passes the player id as the purchase's payload string.
        Prime31.GoogleIAB.purchaseProduct (vo.android_product_id, App.core.playerVO.id.ToString());
    }
		#endregion

		/// <summary>
		/// Destroys every row at once and rebuilds the list with the stored age type.
		/// </summary>
		public void UpdateShop ()
		{
				foreach (PaymentPackItem item in _paymentPackItemList) {
						DestroyImmediate (item.gameObject);
				}
				_paymentPackItemList.Clear ();
				foreach (PaymentPowerItem item in _paymentPowerItemList) {
						DestroyImmediate (item.gameObject);
				}
				_paymentPowerItemList.Clear ();
				Initialize (_ageType);
		}

		/// <summary>
		/// Calls Dispose on every pack and power row found under the two content transforms, then
		/// destroys the window.
		/// </summary>
		protected override void Dispose ()
		{
				base.Dispose ();

				foreach (Transform item in _itemPackContent) {
						PaymentPackItem packItem = item.GetComponent<PaymentPackItem> ();
						if (packItem != null) {
								packItem.Dispose ();
						}
				}

				foreach (Transform item in _powerContent) {
						PaymentPowerItem powerItem = item.GetComponent<PaymentPowerItem> ();
						if (powerItem != null) {
								powerItem.Dispose ();
						}
				}
				Destroy (gameObject);
		}

}
}
