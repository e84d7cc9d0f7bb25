// Stand-in of Prime31's Google Play billing plug-in (namespace Prime31): GoogleIAB, the
// GoogleIABManager events and AbstractManager's shared object. There is no Play store here: the
// service binds, an inventory query answers with no purchases, and every purchase answers unpaid
// (purchaseFailedEvent), unless a test's own call set GoogleIAB.standInPaid. Answers arrive on a
// later frame, through the manager component, as the plug-in's do.
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string orderId;
        public string productId;
        public string developerPayload;
        public string purchaseToken;
        public string originalJson;
    }

    public class GoogleSkuInfo
    {
        public string productId;
    }

    public class AbstractManager : MonoBehaviour
    {
        static GameObject _managerObject;

        /// <summary>The one object that holds the plug-in's manager components.</summary>
        public static GameObject getPrime31ManagerGameObject()
        {
            if (_managerObject == null) _managerObject = new GameObject("prime[31]");
            return _managerObject;
        }
    }

    public class GoogleIABManager : AbstractManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;

        static GoogleIABManager _instance;
        readonly List<Action> _answers = new List<Action>();

        static GoogleIABManager instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = getPrime31ManagerGameObject();
                    _instance = go.GetComponent<GoogleIABManager>();
                    if (_instance == null) _instance = go.AddComponent<GoogleIABManager>();
                }
                return _instance;
            }
        }

        internal static void Answer(Action answer) { instance._answers.Add(answer); }

        /// <summary>Answers not yet given are dropped with the service.</summary>
        internal static void Unbind()
        {
            if (_instance != null) _instance._answers.Clear();
        }

        void Update()
        {
            var answers = _answers.ToArray();
            _answers.Clear();
            foreach (var answer in answers) answer();
        }

        internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
        internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
        internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
    }

    public static class GoogleIAB
    {
        /// <summary>Billing response code of a purchase the user did not complete.</summary>
        const int ResultUserCanceled = 1;

        static int _orders;

        /// <summary>Not Prime31's: a test sets this to have purchases answer paid.</summary>
        public static bool standInPaid;

        /// <summary>Binds the billing service; billingSupportedEvent follows.</summary>
        public static void init(string publicKey)
        {
            GoogleIABManager.Answer(GoogleIABManager.RaiseBillingSupported);
        }

        /// <summary>Nothing has been bought here: no purchases, and each asked-for product listed.</summary>
        public static void queryInventory(string[] skus)
        {
            var purchases = new List<GooglePurchase>();
            var skuInfos = new List<GoogleSkuInfo>();
            foreach (var sku in skus) skuInfos.Add(new GoogleSkuInfo { productId = sku });
            GoogleIABManager.Answer(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, skuInfos));
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            if (!standInPaid)
            {
                GoogleIABManager.Answer(() => GoogleIABManager.RaisePurchaseFailed("User canceled. (response: 1:User Canceled)", ResultUserCanceled));
                return;
            }
            var orderId = "GPA.standin-" + (++_orders);
            var receipt = new JsonData();
            receipt["orderId"] = orderId;
            receipt["productId"] = sku;
            receipt["developerPayload"] = developerPayload;
            receipt["purchaseState"] = 0;
            var purchase = new GooglePurchase
            {
                orderId = orderId,
                productId = sku,
                developerPayload = developerPayload,
                purchaseToken = orderId,
                originalJson = receipt.ToJson(),
            };
            GoogleIABManager.Answer(() => GoogleIABManager.RaisePurchaseSucceeded(purchase));
        }

        public static void unbindService()
        {
            GoogleIABManager.Unbind();
        }
    }
}
