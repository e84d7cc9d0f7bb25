/*
 * Drives the menu bar laid over scenes. It fades in and out through a CanvasGroup added on first
 * use, switches its buttons on and off for the current scene, and routes the return button to
 * whatever action was last set. Menu buttons either load a scene or instantiate a screen or window
 * prefab, often after an asynchronous proxy request, and then hand it to ScreenManager or
 * WindowManager. Incoming chat messages from fayeProxy are routed here to the chat window and to
 * the small chat strip.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Matching;
using Scenes.Shared;
using Scenes.WorldMap;

namespace Jalriren.SceneController
{
    /// <summary>
    /// シーンの上に重なるメニューバー（戻る・ホームボタン、コンテンツボタン、チャット、サポート式姫の顔）。
    /// メニューから開く画面・ウィンドウもここから開く。
    /// </summary>
    public class MainOverlayController : MonoBehaviour
    {
        /// <summary>
        /// Seconds taken by the Enter and Quit fades.
        /// </summary>
        private const float FADE_DURATION = 0.3f;

        /// <summary>
        /// Scene references assigned in the inspector; the Show and Hide methods only switch their
        /// active state.
        /// </summary>
        [SerializeField]
        private GameObject _contentListButtonsGO;
        [SerializeField]
        private GameObject _contentButtonGO;
        [SerializeField]
        private Button _returnButton;
        [SerializeField]
        private GameObject _homeButtonGO;
        [SerializeField]
        private GameObject _keyRingOverlayGO;
        [SerializeField]
        private ProfileFaceIcon _supportUnitFaceIcon;
        [SerializeField]
        private Text _playerNameText;
        [SerializeField]
        private Text _apText;

        /// <summary>
        /// Prefabs instantiated anew on every menu click; each instance is then owned by
        /// ScreenManager or WindowManager.
        /// </summary>
        [SerializeField]
        private GameObject _raidMenuScreenPrefab;
        [SerializeField]
        private GameObject _subStoryMenuScreenPrefab;
        [SerializeField]
        private GameObject _partySelectScreenPrefab;
        [SerializeField]
        private GameObject _profileWindowPrefab;
        [SerializeField]
        private GameObject _mainQuestWindowPrefab;

        /// <summary>
        /// クエストを開く前に呼ぶ（開いているシーンが自分の表示を片付ける）
        /// </summary>
        public Action beforeOpenQuest;

        /// <summary>
        /// Set through SetOnClickReturnButton and read both by the button listener and by
        /// ShowReturnButton.
        /// </summary>
        private Action _onClickReturn;
        /// <summary>
        /// The running fade, kept so that a new Enter or Quit can cancel it before starting
        /// another.
        /// </summary>
        private GoTween _fadeTween;

        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Adds a CanvasGroup on first use when the object lacks one, so fades always have a
        /// target.
        /// </summary>
        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        private ChatWindow _chatWindow;
        public ChatWindow chatWindow
        {
            get
            {
                // Looked up by child name the first time and then cached; the overlay must contain
                // an object named ChatWindow.
                return _chatWindow ?? (_chatWindow = this.FindDeep("ChatWindow").GetComponent<ChatWindow>());
            }
        }

        private UpperSmallChatArea _upperSmallChatArea;
        public UpperSmallChatArea upperSmallChatArea
        {
            get
            {
                // Same lazy lookup, using the name UpperSmallChatArea.
                return _upperSmallChatArea ?? (_upperSmallChatArea = this.FindDeep("UpperSmallChatArea").GetComponent<UpperSmallChatArea>());
            }
        }

        void Awake()
        {
            // The listener reads _onClickReturn at click time, so later SetOnClickReturnButton
            // calls take effect without binding the listener again.
            _returnButton.onClick.AddListener(() =>
            {
                if (_onClickReturn != null)
                {
                    _onClickReturn();
                }
            });
            // チャットの新着はメニューバーの帯とチャットウィンドウ（開いていれば一覧、閉じていればバッジ）へ
            App.proxy.fayeProxy.onReceiveChatMessage = OnReceiveChatMessage;
        }

        private void OnReceiveChatMessage(MessageVO messageVO)
        {
            chatWindow.OnReceiveMessage(messageVO);
            chatWindow.SetBadge(messageVO);
            // The strip above the menu gets the message only while the chat window is closed.
            if (!chatWindow.opened)
            {
                upperSmallChatArea.ReceiveMessage(messageVO);
            }
        }

        /// <summary>
        /// メニューバーにプレイヤー名とスタミナ（現在／最大）を出す
        /// </summary>
        void Update()
        {
            // Refreshed every frame, so name and stamina follow any change to playerVO, which must
            // already be set while the overlay is active. For example, ap 30 and max_ap 50 show as
            // 30／50.
            var playerVO = App.core.playerVO;
            _playerNameText.text = playerVO.name;
            _apText.text = playerVO.ap + "／" + playerVO.max_ap;
        }

        #region 表示

        public void Enter(bool noTime = false)
        {
            // Activates the object first so the fade runs on something visible; the alpha starts
            // from wherever it was left.
            gameObject.SetActive(true);
            Fade(1f, noTime, null);
        }

        /// <summary>
        /// 透明にしてから非表示にする
        /// </summary>
        public void Quit(bool noTime = false)
        {
            // The object is deactivated only after the fade ends, or at once when noTime is set.
            Fade(0f, noTime, () => gameObject.SetActive(false));
        }

        public void ShowContentListButtons()
        {
            _contentListButtonsGO.SetActive(true);
        }

        public void HideContentListButtons()
        {
            _contentListButtonsGO.SetActive(false);
        }

        /// <summary>
        /// withContentListButtons ならコンテンツのボタン一覧も出す
        /// </summary>
        public void ShowContentButton(bool withContentListButtons)
        {
            _contentButtonGO.SetActive(true);
            // Showing the list never hides it again; HideContentListButtons must be called
            // separately.
            if (withContentListButtons)
            {
                ShowContentListButtons();
            }
        }

        public void HideContentButton()
        {
            _contentButtonGO.SetActive(false);
        }

        /// <summary>
        /// 戻るボタンを出し直す。戻り先が無ければ force の時だけ出す。
        /// </summary>
        public void ShowReturnButton(bool force)
        {
            // force shows the button even when no action is set, and a tap then does nothing.
            _returnButton.gameObject.SetActive(force || _onClickReturn != null);
        }

        public void HideReturnButton()
        {
            _returnButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// 戻るボタンの処理。null なら戻るボタンを隠す。
        /// </summary>
        public void SetOnClickReturnButton(Action onClickReturn)
        {
            _onClickReturn = onClickReturn;
            // Visibility follows whether an action exists, replacing any earlier ShowReturnButton
            // or HideReturnButton choice.
            _returnButton.gameObject.SetActive(onClickReturn != null);
        }

        /// <summary>
        /// ホームボタンの表示を切り替え、切り替える前に出ていたかを返す
        /// </summary>
        public bool DispHomeButton(bool disp)
        {
            // activeSelf reads the button's own flag and ignores whether a parent is hidden, so
            // the returned value can be passed back later to restore the exact state.
            bool before = _homeButtonGO.activeSelf;
            _homeButtonGO.SetActive(disp);
            return before;
        }

        /// <summary>
        /// 人形の画面を開いている間は false にして、人形まわりの表示を隠す
        /// </summary>
        public void InKeyRingScreen(bool isShowOverlay)
        {
            _keyRingOverlayGO.SetActive(isShowOverlay);
        }

        public void SetSupportUnitFaceIconAsync()
        {
            // Passes the current player's favorite_appearance_code to the face icon.
            _supportUnitFaceIcon.SetUnitFaceIcon(App.core.playerVO.favorite_appearance_code);
        }

        #endregion

        #region メニュー

        /// <summary>
        /// 協力戦の画面を開く。出現中の敵の一覧を読み込んでから開く。
        /// </summary>
        public void OpenRaidMenuScreen(RaidMenuScreen.Menu menu, int code = 0, RaidMasterVO.Difficulty difficulty = RaidMasterVO.Difficulty.EASY)
        {
            // The screen is built only after the enemy list arrives; until then the current
            // screens stay open.
            App.proxy.matchingProxy.LoadOpenPossibleEnemyList(raidMasterVOs =>
            {
                var screen = Instantiate(_raidMenuScreenPrefab).GetComponent<RaidMenuScreen>();
                screen.Initialize(raidMasterVOs, menu, code, difficulty);
                // Earlier screens are closed first, and the new one is opened with
                // addBackScreenManager true and isBackToPreScreen false, so returning from it
                // closes every screen.
                ScreenManager.CloseAllScreen();
                ScreenManager.Open(screen, true, false);
            });
        }

        public void OpenSubStoryMenuScreen()
        {
            var screen = Instantiate(_subStoryMenuScreenPrefab).GetComponent<SubStoryMenuScreen>();
            screen.Initialize();
            // Same pattern as the raid menu, but without a server request.
            ScreenManager.CloseAllScreen();
            ScreenManager.Open(screen, true, false);
        }

        /// <summary>
        /// 百鬼夜行：開催中のものを読み込み、討伐隊の選択画面を開く
        /// </summary>
        public void OnClickSpeedRunButton()
        {
            App.proxy.speedRunProxy.LoadSpeedRun(speedRunVOs =>
            {
                // Only the first running speed run is used; an empty list shows a notice window
                // instead.
                var speedRunVO = speedRunVOs.FirstOrDefault();
                if (speedRunVO == null)
                {
                    WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "現在開催されている百鬼夜行はありません"));
                    return;
                }
                var screen = Instantiate(_partySelectScreenPrefab).GetComponent<PartySelectScreen>();
                screen.InitializeAsSpeedRun(speedRunVO);
                ScreenManager.CloseAllScreen();
                ScreenManager.Open(screen, true, false);
            });
        }

        public void OnClickChatButton()
        {
            chatWindow.Open();
        }

        public void OnClickProfileButton()
        {
            var window = Instantiate(_profileWindowPrefab).GetComponent<ProfileWindow>();
            window.Initialize();
            WindowManager.OpenWithModal(window, true);
        }

        public void OnClickQuestButton()
        {
            // Runs before the quest request, so the current scene can tidy its display before the
            // window appears.
            if (beforeOpenQuest != null)
            {
                beforeOpenQuest();
            }
            App.proxy.questProxy.LoadCurrentQuests(questVOs =>
            {
                var window = Instantiate(_mainQuestWindowPrefab).GetComponent<MainQuestWindow>();
                window.Initialize(questVOs);
                WindowManager.OpenWithModal(window, true);
            });
        }

        /// <summary>
        /// The shop, unit, produce and gacha buttons load a whole scene rather than opening a
        /// screen.
        /// </summary>
        public void OnClickShopButton()
        {
            ShopSceneController.Load();
        }

        public void OnClickUnitMenuButton()
        {
            UnitMenuSceneController.Load();
        }

        public void OnClickProduceButton()
        {
            ProduceMenuSceneController.Load();
        }

        public void OnClickGachaButton()
        {
            GachaMenuSceneController.Load();
        }

        #endregion

        private void Fade(float alpha, bool noTime, Action onComplete)
        {
            // Cancels a fade in progress so that two tweens never drive the alpha at once.
            if (_fadeTween != null)
            {
                _fadeTween.destroy();
                _fadeTween = null;
            }
            if (noTime)
            {
                // Immediate path: sets the alpha and runs onComplete synchronously.
                canvasGroup.alpha = alpha;
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }
            var config = new GoTweenConfig();
            config.floatProp("alpha", alpha);
            config.onComplete(tween =>
            {
                _fadeTween = null;
                // Sets the final alpha directly, so the end value is exact whatever the tween
                // left.
                canvasGroup.alpha = alpha;
                if (onComplete != null)
                {
                    onComplete();
                }
            });
            // Go.to tweens the alpha property of the CanvasGroup over FADE_DURATION seconds.
            _fadeTween = Go.to(canvasGroup, FADE_DURATION, config);
        }
    }
}
