/*
 * Builds one stone-purchase entry in the payment shop, showing the campaign marker, the paid and
 * bonus counts, the price and an asynchronously loaded icon; it works like PaymentPackItem but
 * without bundled items, limits or time left.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.PaymentShop
{
    using Jalriren.Core;
    using Jalriren.VO;

    public class PaymentPowerItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _campaign;

        [SerializeField]
        private Text _numText;

        [SerializeField]
        private Text _omakeNumText;

        [SerializeField]
        private Text _priceText;

        [SerializeField]
        private RawImage _powerRawImage;

        private IDisposable _loadIconSubScription;

        public void SetData(PaymentShopVO paymentShopVO, Action onClick)
        {
            _campaign.SetActive(paymentShopVO.campaign);
            _numText.text = paymentShopVO.add_charge_point.ToString();
            // A zero bonus clears the text instead of showing a bonus of 0.
            if (0 != paymentShopVO.add_free_point)
            {
                _omakeNumText.text = "＋おまけ " + paymentShopVO.add_free_point;
            }
            else
            {
                _omakeNumText.text = string.Empty;
            }
            _priceText.text = string.Format("{0:#,0}", paymentShopVO.price) + "円";
            _loadIconSubScription = SceneLoader.Instance.LoadAssetBundleAsync(paymentShopVO.icon_path, delegate (UnityEngine.Object asset)
            {
                // The image stays hidden until the texture arrives.
                _powerRawImage.enabled = true;
                _powerRawImage.texture = (Texture2D)asset;
            });

            GetComponent<Button>().onClick.AddListener(delegate ()
            {
                onClick();
            });
        }

        /// <summary>
        /// Releases the icon load handle, then destroys the entry.
        /// </summary>
        public void Dispose()
        {
            if (_loadIconSubScription != null)
            {
                _loadIconSubScription.Dispose();
                _loadIconSubScription = null;
            }
            Destroy(gameObject);
        }
    }
}
