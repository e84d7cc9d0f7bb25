/*
 * Fills one paid-pack card from a PaidPowerShopVO: title, price, remaining time, purchase limit,
 * one child per pack item, and an icon loaded asynchronously, with clicks forwarded to the caller.
 * The icon load handle is kept so that Dispose can release it before destroying the card.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using System;
using Jalriren.Core;
using Scenes.PaymentShop;

namespace Scenes.Shop
{
    public class ItemPackListItem : MonoBehaviour
    {
        [SerializeField] Text _titleText;
        [SerializeField] Text _priceText;
        [SerializeField] Text _remainingTimeText;
        [SerializeField] Text _buyLimitText;
        [SerializeField] GameObject _packItemPrefab;
        [SerializeField] Transform _content;
        [SerializeField] Image _titleFrameImage;
        [SerializeField] Image _mainFrameImage;
        [SerializeField] GameObject _remainingTimeCherry;
        [SerializeField] GameObject _buyLimitCherry;
        [SerializeField] RawImage _packIconImage;
        [SerializeField] GameObject _otokuImage;

        IDisposable _loadIconSubScription;

        public void SetData(PaidPowerShopVO paidPowerShopVO, Action onClick)
        {
            _titleText.text = paidPowerShopVO.name;
            _priceText.text = string.Format("{0:#,0}", paidPowerShopVO.price);

            // 残り日数を記入
            if (paidPowerShopVO.end_at.CompareTo(default(DateTime)) != 0)
            {
                // An end_at other than default(DateTime) marks a time-limited offer; each branch
                // below adds 1 before flooring.
                _otokuImage.SetActive(true);
                var timeSpan = paidPowerShopVO.end_at - App.Now;
                if (timeSpan.TotalHours > 24)
                {
                    // Over 24 hours shows days: 30 hours gives floor(1.25 + 1) = 2, and exactly 48
                    // hours gives 3.
                    _remainingTimeText.text = "あと" + Mathf.FloorToInt((float)timeSpan.TotalHours/ 24 + 1) + "日";
                }
                else if (timeSpan.TotalHours < 1)
                {
                    // Under an hour shows minutes: 30.5 minutes gives 31.
                    _remainingTimeText.text = "あと" + Mathf.FloorToInt((float)timeSpan.TotalMinutes + 1) + "分";
                }
                else
                {
                    // From 1 to 24 hours shows hours: 5.2 hours gives 6.
                    _remainingTimeText.text = "あと" + Mathf.FloorToInt((float)timeSpan.TotalHours + 1) + "時間";
                }
            }
            else
            {
                _remainingTimeText.text = string.Empty;
                _remainingTimeCherry.SetActive(false);
            }

            // 購入個数を記入
            if (paidPowerShopVO.maximum_count != 0)
            {
                // Shows the purchases left, e.g. a maximum of 5 with 2 bought shows 3; a
                // maximum_count of 0 takes the else branch and hides the text and its marker.
                _buyLimitText.text = "購入可能数あと："+(paidPowerShopVO.maximum_count - paidPowerShopVO.current_count);
            }
            else
            {
                _buyLimitText.text = string.Empty;
                _buyLimitCherry.SetActive(false);
            }

            // packの中身を作成
            foreach (var item in paidPowerShopVO.pack_items)
            {
                var packItem = Instantiate(_packItemPrefab).GetComponent<PackItem>();
                packItem.SetData(item);
                packItem.transform.SetParent(_content, false);
            }

            // 画像読み込み
            _loadIconSubScription = SceneLoader.Instance.LoadAssetBundleAsync(paidPowerShopVO.icon_path, (asset) =>
            {
                _packIconImage.texture = (Texture2D) asset;
                _packIconImage.enabled = true;
            });
            
            // The whole card acts as the button and relays clicks to onClick.
            GetComponent<Button>().onClick.AddListener(() =>
            {
                onClick();
            });
        }

        public void Dispose()
        {
            // Releasing the handle and then nulling it lets Dispose run more than once without
            // disposing the load twice.
            if(_loadIconSubScription != null)
            {
                _loadIconSubScription.Dispose();
                _loadIconSubScription = null;
            }
            Destroy(gameObject);
        }
    }
}
