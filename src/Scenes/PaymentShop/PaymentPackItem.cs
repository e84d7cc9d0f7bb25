/*
 * Builds one pack entry in the payment shop from a PaymentShopVO. It sets the frame colour, title,
 * paid and bonus stone counts, price, time left and purchase limit. It adds a PackItem row for
 * each bundled item and loads the pack icon. The icon loads asynchronously, and the handle is kept
 * so Dispose can release it before the object is destroyed. The caller's onClick is attached to
 * the entry's Button, and each call of SetData adds more rows and another listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.PaymentShop
{
    using Jalriren.Core;
    using Jalriren.VO;

    public class PaymentPackItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _campaign;

        [SerializeField]
        private Text _titleText;

        [SerializeField]
        private Text _numText;

        [SerializeField]
        private Text _omakeNumText;

        [SerializeField]
        private Text _priceText;

        [SerializeField]
        private Text _remainingTimeText;

        [SerializeField]
        private Text _buyLimitText;

        [SerializeField]
        private GameObject _packItemPrefab;

        [SerializeField]
        private Transform _content;

        [SerializeField]
        private Image _titleFrameImage;

        [SerializeField]
        private Image _mainFrameImage;

        [SerializeField]
        private GameObject _remainingTimeCherry;

        [SerializeField]
        private GameObject _buyLimitCherry;

        [SerializeField]
        private Sprite _titleYellowFrameSprite;

        [SerializeField]
        private Sprite _mainYellowFrameSprite;

        [SerializeField]
        private Sprite _titleGreenFrameSprite;

        [SerializeField]
        private Sprite _mainGreenFrameSprite;

        [SerializeField]
        private RawImage _packIconImage;

        [SerializeField]
        private GameObject _otokuImage;

        /// <summary>
        /// Handle returned by the icon load, released in Dispose.
        /// </summary>
        private IDisposable _loadIconSubScription;

        public void SetData(PaymentShopVO paymentShopVO, Action onClick)
        {
            // Subscription packs get the green frame, which takes priority over campaign. Campaign
            // packs get yellow, and other packs keep the prefab's own frame sprites.
            if (0 != paymentShopVO.subscribable_days)
            {
                _titleFrameImage.sprite = _titleGreenFrameSprite;
                _mainFrameImage.sprite = _mainGreenFrameSprite;
            }
            else if (paymentShopVO.campaign)
            {
                _titleFrameImage.sprite = _titleYellowFrameSprite;
                _mainFrameImage.sprite = _mainYellowFrameSprite;
            }
            _titleText.text = paymentShopVO.name;
            _numText.text = "神霊石" + paymentShopVO.add_charge_point;
            if (0 != paymentShopVO.add_free_point)
            {
                _omakeNumText.text = "＋おまけ " + paymentShopVO.add_free_point;
            }
            else
            {
                _omakeNumText.text = string.Empty;
            }
            // "#,0" formats the price with group separators and no decimals; 12000 becomes
            // "12,000" under a comma-grouping culture.
            _priceText.text = string.Format("{0:#,0}", paymentShopVO.price) + "円";
            // A default DateTime in end_at means the offer has no end date. Any other value marks
            // a limited offer: the deal badge is turned on and the time left is shown.
            if (new DateTime().CompareTo(paymentShopVO.end_at) != 0)
            {
                _otokuImage.SetActive(true);
                TimeSpan diff = paymentShopVO.end_at - App.Now;
                // Each unit rounds down and adds one, so the display never reads zero. 50 hours
                // gives 3 days; exactly 24 hours falls to the hours branch and shows 25 hours. 5.5
                // hours gives 6 hours, and 30 minutes gives 31 minutes.
                if(diff.TotalHours > 24)
                {
                    _remainingTimeText.text ="あと" + (Mathf.FloorToInt((float)diff.TotalHours / 24) + 1) + "日";
                }
                else if(diff.TotalHours < 1)
                {
                    _remainingTimeText.text = "あと" + (Mathf.FloorToInt((float)diff.TotalMinutes) + 1) + "分";
                }
                else
                {
                    _remainingTimeText.text = "あと" + (Mathf.FloorToInt((float)diff.TotalHours) + 1) + "時間";
                }
                
            }
            else
            {
                _remainingTimeText.text = string.Empty;
                _remainingTimeCherry.SetActive(false);
            }

            // A maximum_count of 0 means no purchase limit. Otherwise the remaining count is
            // shown; a limit of 3 with 1 already bought shows 2.
            if(paymentShopVO.maximum_count != 0)
            {
                _buyLimitText.text = "購入可能数あと：" + (paymentShopVO.maximum_count - paymentShopVO.current_count);
            }
            else
            {
                _buyLimitText.text = string.Empty;
                _buyLimitCherry.SetActive(false);
            }

            foreach (ItemVO itemVO in paymentShopVO.pack_items)
            {
                PackItem packItem = Instantiate(_packItemPrefab).GetComponent<PackItem>();
                packItem.SetData(itemVO, paymentShopVO.subscribable_days);
                // Passing worldPositionStays as false lets the row take its layout from _content
                // instead of keeping its world transform.
                packItem.transform.SetParent(_content, false);
            }

            _loadIconSubScription = SceneLoader.Instance.LoadAssetBundleAsync(paymentShopVO.icon_path, delegate (UnityEngine.Object asset)
            {
                _packIconImage.texture = (Texture2D)asset;
                // The image is enabled only once a texture has arrived.
                _packIconImage.enabled = true;
            });

            GetComponent<Button>().onClick.AddListener(delegate ()
            {
                onClick();
            });
        }

        /// <summary>
        /// Releases the icon load handle before destroying the object. Resetting the field to null
        /// makes a second call skip that release.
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
