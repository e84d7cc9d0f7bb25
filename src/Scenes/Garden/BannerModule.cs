/*
 * Runs a home-screen banner carousel. Initialize creates one list item per banner record, wires
 * each item's swipe callbacks, and builds either one indicator button per banner or, above six
 * banners, an "n / total" counter. Update advances automatically every five seconds, while a swipe
 * steps manually and restarts that timer. Scroll wraps the index and tweens the parent's anchored
 * position by the banner width. A banner click dispatches on its function code to a web page, the
 * payment shop, the tower scene or the gacha scene, and Dispose destroys the created buttons and
 * banner items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Facebook.Unity;

namespace Scenes.Garden
{
    public class BannerModule : MonoBehaviour
    {
        [SerializeField]
        private GameObject _bannerListItemPrefab;
        [SerializeField]
        private Transform _bannerListParent;
        [SerializeField]
        private Text _pageNumText;
        [SerializeField]
        private GameObject _paymentShopWindowPrefab;

        //Button用
        [SerializeField]
        private Transform _buttonParent;
        [SerializeField]
        private GameObject _buttonPrefab;
        [SerializeField]
        private Sprite _buttonUpTexture;
        [SerializeField]
        private Sprite _buttonDownTexture;

        /// <summary>
        /// Buttons are created in banner order, so SetButtonLighting can match them to
        /// _currentIndex by position.
        /// </summary>
        private List<GameObject> _createdButtons = new List<GameObject>();

        /// <summary>
        /// Seconds between automatic advances.
        /// </summary>
        private const float SCROLL_TIME = 5f;
        /// <summary>
        /// Horizontal step per banner: banner k is shown when the parent sits at x = -k * 230.
        /// </summary>
        private const float BANNER_WIDTH = 230f;
        /// <summary>
        /// With more banners than this, the page-number text replaces the indicator buttons.
        /// </summary>
        private const int MAX_BUTTON_NUM = 6;
        /// <summary>
        /// Seconds since the last scroll, reset by both automatic and swipe scrolls.
        /// </summary>
        private float _sec = 0;
        private int _currentIndex = 0;
        private GoTween _tween;

        /// <summary>
        /// Read by UpdatePageCount for the total shown in the counter and for the button threshold.
        /// </summary>
        private List<HomeBannerMasterVO> _masterList = new List<HomeBannerMasterVO>();

        public void Initialize(List<HomeBannerMasterVO> masterVOs)
        {
            _masterList = masterVOs;

            // An empty list hides the whole module, and Unity does not call Update on an inactive
            // object, so no scrolling runs.
            if (masterVOs.Count == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // Each call appends new items and buttons to whatever is already under the parents;
            // Dispose is what removes them.
            CreateBannerList(masterVOs);

            CreateButtons(masterVOs);

            _currentIndex = 0;
            _sec = 0;
        }

        private void CreateBannerList(List<HomeBannerMasterVO> masterVOs)
        {
            foreach (HomeBannerMasterVO master in masterVOs)
            {
                var item = Instantiate(_bannerListItemPrefab).GetComponent<HomeBannerListItem>();
                item.Initialize(master, OnClickBannerButton);
                item.transform.SetParent(_bannerListParent, worldPositionStays: false);

                var swipe = item.GetComponent<Jalriren.UI.Swipe>();
                // A left swipe moves to the next banner (toRight true), and a right swipe moves to
                // the previous one.
                swipe.onSwipeLeft = () => OnSwipe(true);
                swipe.onSwipeRight = () => OnSwipe(false);
            }
        }

        private void CreateButtons(List<HomeBannerMasterVO> masterVOs)
        {
            // For example, eight banners show the counter "1 / 8" and hide the button row, while
            // four banners get four buttons.
            if (masterVOs.Count > MAX_BUTTON_NUM)
            {
                _pageNumText.gameObject.SetActive(true);
                _buttonParent.gameObject.SetActive(false);
            }
            else
            {
                foreach (HomeBannerMasterVO master in masterVOs)
                {
                    var item = Instantiate(_buttonPrefab);
                    _createdButtons.Add(item);
                    item.transform.SetParent(_buttonParent, worldPositionStays: false);
                }
            }

            UpdatePageCount();
        }

        public void Update()
        {
            // The check runs before the frame's delta is added, so the scroll fires on the first
            // frame after five seconds have built up.
            if (_sec >= SCROLL_TIME)
            {
                Scroll(toRight: true);
                _sec = 0;
            }

            _sec += Time.deltaTime;
        }

        /// <summary>
        /// Restarting the timer makes the automatic advance wait a full interval after a manual
        /// swipe.
        /// </summary>
        public void OnSwipe(bool toRight)
        {
            Scroll(toRight);
            _sec = 0;
        }

        private void Scroll(bool toRight = true)
        {
            // The range comes from the actual child count rather than from _masterList.
            int count = _bannerListParent.childCount;

            if (count == 0)
            {
                return;
            }

            if (toRight)
            {
                _currentIndex++;
            }
            else
            {
                _currentIndex--;
            }

            // Adding count keeps the value non-negative before the modulo. With four banners,
            // going left from 0 gives (4 - 1) % 4 = 3, and going right from 3 gives 8 % 4 = 0.
            _currentIndex = (count + _currentIndex) % count;

            UpdatePageCount();

            // Moves over one second with QuartOut easing to x = -index * 230, so index 2 lands at
            // -460. The handler below destroys this tween when it completes.
            GoTween _tween = ((RectTransform)_bannerListParent).anchoredPositionTo(1, new Vector2(-_currentIndex * BANNER_WIDTH, 0f), GoEaseType.QuartOut);
            _tween.play();

            _tween.setOnCompleteHandler((t) =>
            {
                _tween.destroy();
                _tween = null;
            });
        }

        public void OnClickBannerButton(HomeBannerMasterVO master)
        {
            // The stored int is cast to the enum; any value not listed does nothing.
            switch ((HomeBannerMasterVO.FUNCTION)master.function)
            {
                case HomeBannerMasterVO.FUNCTION.OPEN_SITE:
                    // The banner's site_url is appended to the configured site host.
                    App.webView.Show(ServerConfig.Instance.siteHost + master.site_url, "お知らせ");
                    break;
                case HomeBannerMasterVO.FUNCTION.GO_PAYMENT_SHOP:
                    // The window is instantiated in both branches. It is opened modally only when
                    // ageType is -1; any other value goes straight to the buy window.
                    var window = Instantiate(_paymentShopWindowPrefab).GetComponent<Scenes.Shared.PaymentShopAgeWindow>();

                    if (SavableSingleton<AgeVerification>.Instance.ageType == -1)
                    {
                        WindowManager.OpenWithModal(window);
                    }
                    else
                    {
                        window.OpenPaymentShopBuyWindow();
                    }

                  break;
                case HomeBannerMasterVO.FUNCTION.GO_TOWER:
                        // Player rank 10 or higher loads the tower scene; otherwise a confirm
                        // window with a single close button explains the rank requirement.
                        if(App.core.playerVO.rank >= 10)
                        {
                            TowerMapSceneController.Load();
                        }
                        else
                        {
                            var _window = ConfirmWindow.Build("確認", "黄泉比良坂はプレイヤーランク" + 10 + "で解放されます。", null, "閉じる");
                            WindowManager.OpenWithModal(_window);
                        }
                        break;
                case HomeBannerMasterVO.FUNCTION.GO_GACHA:
                    GachaMenuSceneController.Load();
                    break;
                default:
                  break;
            }
        }

        /// <summary>
        /// Uses the same threshold as CreateButtons, so it updates whichever display was built.
        /// </summary>
        private void UpdatePageCount()
        {
            if (_masterList.Count > MAX_BUTTON_NUM)
            {
                _pageNumText.text = (_currentIndex + 1) + " / " + _masterList.Count;
            }
            else
            {
                SetButtonLighting();
            }
        }

        /// <summary>
        /// The button at _currentIndex gets the up sprite and every other button gets the down
        /// sprite.
        /// </summary>
        private void SetButtonLighting()
        {
            for (int i = 0; i < _createdButtons.Count; i++)
            {
                Image image = _createdButtons[i].GetComponent<Image>();

                if (i == _currentIndex)
                {
                    image.sprite = _buttonUpTexture;
                }
                else
                {
                    image.sprite = _buttonDownTexture;
                }
            }
        }

        /// <summary>
        /// Destroys the indicator buttons, calls Dispose on each HomeBannerListItem, then destroys
        /// every child of the banner parent. Unity defers Destroy until the end of the frame, so
        /// iterating the children while destroying them does not skip any.
        /// </summary>
        public void Dispose()
        {
            if (_tween != null)
            {
                _tween.complete();
                _tween = null;
            }

            foreach (GameObject item in _createdButtons)
            {
                Destroy(item.gameObject);
            }

            _createdButtons.Clear();

            _bannerListParent.GetComponentsInChildren<HomeBannerListItem>().ForEach(item => item.Dispose());

            foreach (Transform child in _bannerListParent)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Returns true only for OPEN_SITE and GO_PAYMENT_SHOP.
        /// </summary>
        private bool CheckBannerFunction(HomeBannerMasterVO master)
        {
            switch ((HomeBannerMasterVO.FUNCTION)master.function)
            {
                case HomeBannerMasterVO.FUNCTION.OPEN_SITE:
                    return true;
                case HomeBannerMasterVO.FUNCTION.GO_PAYMENT_SHOP:
                    return true;
                default:
                    return false;
            }
        }
    }
}
