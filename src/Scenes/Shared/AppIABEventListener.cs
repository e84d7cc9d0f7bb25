using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;

namespace Prime31
{
	/// <summary>
	/// Sits on the App's InAppBilling object and receives the billing plug-in's answers. Once
	/// billing is bound the listed shop entries are queried; a paid purchase of one of them is
	/// confirmed with the server, then the player and the open shop window are refreshed.
	/// </summary>
	public class AppIABEventListener : MonoBehaviour
	{
		List<PaymentShopVO> _powerItemVOList = new List<PaymentShopVO>();

		public void SetPowerItemVOList (List<PaymentShopVO> vos)
		{
				_powerItemVOList = vos;
		}

		void OnEnable ()
		{
				GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
				GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
				GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
		}

		void OnDisable ()
		{
				GoogleIABManager.billingSupportedEvent -= BillingSupportedEvent;
				GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceededEvent;
				GoogleIABManager.purchaseFailedEvent -= PurchaseFailedEvent;
		}

		/// <summary>
		/// Once billing is bound, the listed products are queried; the shop waits for that answer
		/// before its first purchase.
		/// </summary>
		void BillingSupportedEvent ()
		{
				GoogleIAB.queryInventory (_powerItemVOList.Select (a => a.android_product_id).ToArray ());
		}

		void PurchaseSucceededEvent (GooglePurchase purchase)
		{
				var vo = _powerItemVOList.FirstOrDefault (a => a.android_product_id == purchase.productId);
				if (vo == null) {
						return;
				}
				Debug.Log ("課金完了 name:" + vo.name + " productID:" + purchase.productId);
				App.proxy.paymentShopProxy.AfterPayment (purchase.productId, purchase.originalJson, purchase.orderId, Application.version, json => {
						App.proxy.playerProxy.LoadSelf (() => {
								SceneLoader.Instance.HideHTTPConnectionModal ();
								if (PaymentShopBuyWindow.Instance != null) {
										PaymentShopBuyWindow.Instance.UpdateShop ();
								}
						});
				}, www => SceneLoader.Instance.HideHTTPConnectionModal ());
		}

		void PurchaseFailedEvent (string error, int response)
		{
				Debug.Log ("課金失敗 " + error);
				SceneLoader.Instance.HideHTTPConnectionModal ();
		}
	}
}
