/*
 * Runs the garden scene, both for the player's own garden and for a visit to another player's
 * garden. The static LoadMyGarden and LoadOtherGarden methods fetch data through proxies and then
 * load the "Garden" scene. They first add the needed asset bundle names, then call
 * InitializeMyGarden or InitializeOtherGarden on the loaded controller. After a login in the own
 * garden, popups open in a fixed chain: comeback campaign, limited login bonus, regular login
 * bonus, event check, then an NPC greeting cut-in, ordered by static flags that coroutines poll.
 * Subscriptions and the cut-in timer are released in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.UI;
using Scenes.Garden;
using Scenes.Shared;
using Scenes.WorldMap.EventMap;
using Scenes.Guild;
using Scenes.Event;
using UniRx;
using UniLinq;

namespace Jalriren.SceneController
{
	public class GardenSceneController : SceneControllerBase
	{
		[SerializeField]
		GardenManager _gardenManager;
		[SerializeField]
		CutInOut _cutInOut;
		[SerializeField]
		BalloonMove _shikihimeComment;
		[SerializeField]
		GameObject _limitedLoginBonusScreenPrefab;
		[SerializeField]
		GameObject _loginBonusWindowPrefab;
		[SerializeField]
		GameObject _comebackCampaignScreenPrefab;
		[SerializeField]
		GameObject _presentBoxWindowPrefab;
		[SerializeField]
		GameObject _searchGuildScreenPrefab;
		[SerializeField]
		GameObject _invitedGuildScreenPrefab;
		[SerializeField]
		GameObject _guildScreenPrefab;
		[SerializeField]
		GameObject _OtherWindowPrefab;
        [SerializeField]
        GameObject _NoticeWindowPrefab;
        [SerializeField]
        NextChallengeBalloon _nextChallengeBalloon;
        [SerializeField]
        Image _nextChallengeButtonImage;
        [SerializeField]
        Sprite _openNextChallengeSprite;
        [SerializeField]
        Sprite _closeNextChallengeSprite;
        [SerializeField]
        GameObject _bingoScreenPrefab;
        [SerializeField]
        GameObject _startEditGardenButtonGO;
        [SerializeField]
        GameObject _inEditGardenButtonGO;
        [SerializeField]
        GameObject _myGardenUIGO;
        [SerializeField]
        GameObject _otherGardenUIGO;
        [SerializeField]
        GameObject _openGardenWindowTabGO;
        [SerializeField]
        GameObject _speedRunScreenPrefab;
        [SerializeField]
        BannerModule _bannerModule;
		[SerializeField]
		EventMapBalloon _eventMapBalloon;
        [SerializeField]
        GameObject _eventButtonGO;
		[SerializeField]
		ShadingButton _seasonEventButton;
        [SerializeField]
        ShadingButton _lotteryEventButton;
        [SerializeField]
        GameObject _lotteryWindowPrefab;
        [SerializeField]
        GameObject _guildInviteBadgeGO;
        [SerializeField]
        PlayerInfoAssignment _otherPlayerInfo;
        [SerializeField]
        Text _screenShotModeText;
        [SerializeField]
        GameObject _huntScreenPrefab;
        [SerializeField]
        GameObject _huntingIconGO;
        [SerializeField]
        GameObject _huntingEffectGO;
        [SerializeField]
        GameObject _supplyingIconGO;
        [SerializeField]
        GameObject _screenShotTweetButtonGO;

        /// <summary>
        /// Optional component found on the same GameObject in Awake; it stays null when absent, and
        /// every use below is null-checked.
        /// </summary>
        TanabataEventManager _gardenBattleManager;

		/// <summary>
		/// Set when the login bonus request started in LoadMyGarden returns;
		/// OpenLimitedLoginBonusScreenAsync waits for it. These static flags outlive a scene
		/// instance, so both Load methods reset them.
		/// </summary>
		static bool _isLoadLoginBonus;
		/// <summary>
		/// Becomes true when the limited login bonus screen is closed or there is none;
		/// OpenLoginBonusWindowAsync waits on it.
		/// </summary>
		static bool _isOpenedLimitedLoginBonusScreen;
        /// <summary>
        /// Becomes true when the comeback campaign screen is closed or skipped; together with
        /// _isLoadLoginBonus it gates the limited login bonus screen.
        /// </summary>
        static bool _isOpenedCampaignScreen;
		/// <summary>
		/// Only LoadMyGarden(isLogin: true) sets this; it decides whether the campaign screen and
		/// the NPC greeting appear.
		/// </summary>
		static bool _isLogin;

        /// <summary>
        /// -1 means no face cut-in is showing. Together with _selectedIsShikihime it identifies the
        /// current cut-in, because a shikihime and an NPC can share the same code.
        /// </summary>
        int _selectedCode = -1;
		/// <summary>
		/// Chosen in LoadMyGarden before any data loads, and later used by
		/// CutinNpcFaceSceneAfterLogin.
		/// </summary>
		NpcMasterVO _pickedNPC;
        bool _isMyGarden;

        IDisposable _guildBadgeSubscription;
        IDisposable _guildButtonSubscription;
        IDisposable _timeSpanSubscription;

        bool _selectedIsShikihime;
		/// <summary>
		/// True only while HideAllUI's screenshot mode is active; ShowAllUI does nothing otherwise.
		/// </summary>
		bool _isHideAllUI;

		public override string sceneName { get { return "Garden"; } }
		/// <summary>
		/// Coming back to this scene always reloads the own garden with default arguments, so it is
		/// not treated as a login.
		/// </summary>
		public override Action returnThisScene { get { return () => LoadMyGarden(); } }

		protected override void Awake()
		{
			base.Awake();

            // In the own garden this shows the shared overlay and builds banners from entries with
            // isShow, sorted by position. It also hooks beforeOpenQuest, so opening a quest from
            // the overlay closes the next-challenge balloon. A visited garden quits the overlay
            // instead.
            this.onBeforeEnter += () => {
                if (_isMyGarden) {
                    SceneLoader.Instance.EnterOverlay(false);
                    _shikihimeComment.SetLocalScaleZero();
                    _eventButtonGO.SetActive(true);

                    var bannerVOs = App.core.homeBannerMasterDic.Values.Where(a => a.isShow).OrderBy(a => a.position).ToList();
                    _bannerModule.Initialize(bannerVOs);
                    
                    SceneLoader.Instance.mainOverlay.beforeOpenQuest = CloseNextChallengeBalloon;
                }
                else {
			        SceneLoader.Instance.QuitOverlay(true);
                }
			};
            this.onBeforeQuit += () => {
                // Cleared on quit so the overlay no longer calls back into this controller after
                // the scene is left.
                SceneLoader.Instance.mainOverlay.beforeOpenQuest = null;
            };
            _gardenBattleManager = GetComponent<TanabataEventManager>();
		}

        /// <summary>
        /// The calls are chained: garden data, then matching data, then the scene load. The login
        /// bonus request runs alongside them, and its completion only flips _isLoadLoginBonus. If
        /// withSpeedRunScreen is true it wins over withGuildHuntScreen.
        /// </summary>
        public static void LoadMyGarden(bool isLogin = false, bool withSpeedRunScreen = false, bool withGuildHuntScreen = false) {
            _isLoadLoginBonus = false;
            _isOpenedLimitedLoginBonusScreen = false;
            _isOpenedCampaignScreen = false;
			_isLogin = isLogin;

            // Picked before the async loads start, and handed to InitializeMyGarden, which stores
            // it for the greeting.
            NpcMasterVO pickedNPCVO = VoiceMasterVO.PickVoice(11, 0, 0).npcMaster;

            App.proxy.gardenProxy.Load((gardenObjectVOs, haveAp) => {
                App.proxy.matchingProxy.Load(() => {
                    var unitVOs = PickUnitVOs();
                    // The first callback adds the units' and objects' bundle names to the loader's
                    // list. The second receives the same lists and initializes the garden.
                    SceneLoader.Instance.LoadSceneAsync("Garden", c => {
                        var garden = c as GardenSceneController;
                        garden.BuildLoadAsseBundleNameList(unitVOs, gardenObjectVOs);
                    }, c => {
                        var garden = c as GardenSceneController;
                        garden.InitializeMyGarden(unitVOs, gardenObjectVOs, pickedNPCVO, haveAp);
                        if (withSpeedRunScreen) {
                            garden.OnClickHyakkiButton();
                        }
                        else if (withGuildHuntScreen) {
                            garden.OpenGuildHuntScreen(true);
                        }
                    }, true, true, false);
                }, true);
            }, true);

            App.proxy.playerProxy.LoginBonus(() => {
                _isLoadLoginBonus = true;
            });
        }

        /// <summary>
        /// player_id is passed to the proxy unchanged; ToOtherGarden calls this with the default.
        /// </summary>
        public static void LoadOtherGarden(int player_id = -1)
		{
			_isLoadLoginBonus = false;
            _isOpenedLimitedLoginBonusScreen = false;
            _isOpenedCampaignScreen = false;
			_isLogin = false;

            // Unlike the own garden, the units come from the server response together with the
            // visited player's data, and no login bonus or matching request is made.
            App.proxy.gardenProxy.LoadOtherGardenInfo(player_id, 
                (gardenObjectVOs, unitVOs, playerVO) => {
                    SceneLoader.Instance.LoadSceneAsync("Garden", 
                        c => {
                            var garden = c as GardenSceneController;
                            garden.BuildLoadAsseBundleNameList(unitVOs, gardenObjectVOs);
                        }, 
                        c => {
                            var garden = c as GardenSceneController;
                            garden.InitializeOtherGarden(unitVOs, gardenObjectVOs, playerVO);
                        }, true, true, false);
            });
		}

		/// <summary>
		/// Takes units from parties of kind 0 whose index is below the garden_party_num setting,
		/// flattened into one list. For example, a setting of 2 uses parties 0 and 1. If that
		/// yields nothing, one random unit from all owned units is used, which needs
		/// App.core.unitVOs to be non-empty.
		/// </summary>
		static List<UnitVO> PickUnitVOs()
		{
			var gardenPartyNum = SavableSingleton<Settings>.Instance.garden_party_num;
			var pickedUnitVOs = App.core.partyVOs.Where(a => a.kind == 0 && a.index < gardenPartyNum).SelectMany(a => a.unitVOs).ToList();
			
            if (pickedUnitVOs.Count == 0)
			{
				var randomIndex = UnityEngine.Random.Range(0, App.core.unitVOs.Count);
				var dummyUnitVO = App.core.unitVOs[randomIndex];
				pickedUnitVOs.Add(dummyUnitVO);
			}
			
            return pickedUnitVOs;
		}

        /// <summary>
        /// Adds a chip image and a face image for each unit, and an icon for each garden object.
        /// Repeated paths are added again without filtering.
        /// </summary>
        void BuildLoadAsseBundleNameList(List<UnitVO> unitVOs, List<GardenObjectVO> gardenObjectVOs)
		{
			unitVOs.ForEach(unitVO => SceneLoader.Instance.loadAssetBundleNameList.Add(unitVO.chip_path));
			unitVOs.ForEach(unitVO => SceneLoader.Instance.loadAssetBundleNameList.Add(unitVO.face_scene_image_path));
			gardenObjectVOs.ForEach(gardenObjectVO => SceneLoader.Instance.loadAssetBundleNameList.Add(gardenObjectVO.itemMaster.asset_bundle_icon_path));
		}

		void InitializeMyGarden(List<UnitVO> unitVOs, List<GardenObjectVO> gardenObjectVOs, NpcMasterVO pickedNPC, int haveAp)
        {
            // The arguments are the chip tap handler, the callback that leaves screenshot mode,
            // the scroll handler, the AP value and true for the own garden. InitializeOtherGarden
            // passes nulls, 0 and false instead.
            _gardenManager.Initialize(unitVOs, gardenObjectVOs, OnClickCharChip, ShowAllUI, OnScrollGarden, haveAp, true);
            _pickedNPC = pickedNPC;
            _isMyGarden = true;
            _myGardenUIGO.SetActive(true);

            // ObserveEveryValueChanged checks huntingStatus every frame and refreshes the icons
            // when it changes.
            _guildButtonSubscription = App.core.ObserveEveryValueChanged(a => a.huntingStatus).Subscribe(_ => {
                SetHuntingStatusIcon();
            });
            SetHuntingStatusIcon();

            // The invite badge shows only while the badge property is true and the player has no
            // guild (guild_id 0).
            _guildBadgeSubscription = App.core.badgeVO.home_guild_invitation_property.Subscribe(a => _guildInviteBadgeGO.SetActive(a && App.core.playerVO.guild_id == 0));

            // With onInitialize true, the balloon opens if there is a next-challenge quest, and no
            // dialog appears when there is none.
            OnClickNextChallengeButton(true);

            // Without a GardenEventBase the season button is hidden. CutinFaceScene and
            // SetShikihimeComment position their UI according to whether this button is visible.
            var eventBase = GetComponent<GardenEventBase>();
            if (eventBase != null)
            {
                eventBase.SetSeasonEventButton(_seasonEventButton);
            }
            else
            {
                _seasonEventButton.gameObject.SetActive(false);
            }

            var now = App.Now;
            // The lottery button is shown only from the first fixed moment (inclusive) until the
            // second (exclusive).
            if (now.CompareTo(new DateTime(2018, 12, 26, 15, 0, 0)) < 0 || App.Now.CompareTo(new DateTime(2019, 1, 9, 15, 0, 0)) >= 0)
            {
                _lotteryEventButton.gameObject.SetActiveEx(false);
            }
            else
            {
                _lotteryEventButton.gameObject.SetActiveEx(true);
                // A click loads the lottery data first and opens the window modally only when that
                // data arrives.
                _lotteryEventButton.onClick.AddListener(() => {
                    App.proxy.eventProxy.LoadLottery(lotteryVO => {
                        var window = Instantiate(_lotteryWindowPrefab).GetComponent<NewYearLotteryWindow>();
                        window.Initialize(lotteryVO);
                        WindowManager.OpenWithModal(window);
                    });
                });
            }

            // The campaign screen opens or is marked done at once. The first coroutine waits for
            // it and for the login bonus data, and the second waits for the limited screen before
            // the regular window.
            OpenComebackCampaignScreen();
            StartCoroutine(OpenLimitedLoginBonusScreenAsync());
			StartCoroutine(OpenLoginBonusWindowAsync());
			
			if (_gardenBattleManager != null)
			{
				_gardenBattleManager.VisitMyGarden();
			}
        }

        void InitializeOtherGarden(List<UnitVO> unitVOs, List<GardenObjectVO> gardenObjectVOs, PlayerVOBase playerVO)
		{
			// A visited garden gets no chip tap or scroll handling and an AP of 0.
			_gardenManager.Initialize(unitVOs, gardenObjectVOs, null, ShowAllUI, null, 0, false);
            _isMyGarden = false;
            _otherGardenUIGO.SetActive(true);
			_otherPlayerInfo.SetData(playerVO);
			
			if (_gardenBattleManager != null)
			{
				_gardenBattleManager.VisitOtherGarden(playerVO.id);
			}
		}

        /// <summary>
        /// Cases 3 and the default both hide all three objects.
        /// </summary>
        void SetHuntingStatusIcon()
        {
            switch (App.core.huntingStatus)
            {
                // 救援募集
                case 1:
                    _huntingIconGO.SetActive(false);
                    _supplyingIconGO.SetActive(true);
                    _huntingEffectGO.SetActive(false);
                    break;
                // 攻略
                case 2:
                    _huntingIconGO.SetActive(true);
                    _supplyingIconGO.SetActive(false);
                    _huntingEffectGO.SetActive(true);
                    break;
                // Same result as the default branch.
                case 3:
                    _huntingIconGO.SetActive(false);
                    _supplyingIconGO.SetActive(false);
                    _huntingEffectGO.SetActive(false);
                    break;
                default:
                    _huntingIconGO.SetActive(false);
                    _supplyingIconGO.SetActive(false);
                    _huntingEffectGO.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Chip taps always show a shikihime cut-in with its comment balloon for 6 seconds.
        /// </summary>
        void OnClickCharChip(UnitVO unitVO)
        {
            CutinFaceScene(true, unitVO.job_code, unitVO.face_scene_image_path, unitVO.name, unitVO.shikihime_master.message, 6f);
        }

        /// <summary>
        /// Returns early when the same cut-in is already showing, so tapping the same chip again
        /// does not restart it. Otherwise the previous face is removed at once, the new face is
        /// created from the cached assetMap entry or loaded asynchronously, and it slides in. It
        /// slides to x -170 when an event button is visible and to x -300 when none is.
        /// </summary>
        void CutinFaceScene(bool isShikihime, int code, string faceScenePath, string name, string message, float showTime = 6f)
		{
			if (_selectedIsShikihime == isShikihime && code == _selectedCode) return;

            _selectedIsShikihime = isShikihime;
			_selectedCode = code;
			_shikihimeComment.SetLocalScaleZero();
			// Moves the panel off to x -1024 with no animation, keeping its current y.
			_cutInOut.FadeOutNoTime(new Vector2(-1024f, _cutInOut.transform.GetRectTransform().anchoredPosition.y));
			_cutInOut.ClearChild();

			// On a cache miss the face is created only when the bundle load finishes, after the
			// fade-in has already started.
			if (!assetMap.ContainsKey(faceScenePath))
			{
				SceneLoader.Instance.LoadAssetBundleAsync(faceScenePath, asset =>
				{
					var go = (GameObject)Instantiate((GameObject)asset);
					go.transform.SetParent(_cutInOut.transform, false);
					go.GetComponentInChildren<Image>().raycastTarget = false;   // フェイススキャンからUnitScreenが開かないようにする
				});
			}
			else
			{
				var go = (GameObject)Instantiate(assetMap[faceScenePath]);
				go.transform.SetParent(_cutInOut.transform, false);
				go.GetComponentInChildren<Image>().raycastTarget = false;   // フェイススキャンからUnitScreenが開かないようにする
			}
			
			if (_seasonEventButton.gameObject.activeSelf || _lotteryEventButton.gameObject.activeSelf)
			{
				_cutInOut.StartFadeIn(0.25f, new Vector2(-170f, -200f));
			}
			else
			{
				_cutInOut.StartFadeIn(0.25f, new Vector2(-300f, -200f));
			}
			
			if (isShikihime)
            {
                // Only shikihime cut-ins get the comment balloon. "(player)" in the message is
                // replaced by the player's name.
                SetShikihimeComment(name, message.Replace("(player)", App.core.playerVO.name));
            }
            // Disposing the old timer stops an earlier cut-in's timer from hiding this new one
            // early.
            _timeSpanSubscription?.Dispose();
            // Interval would fire repeatedly, but the handler disposes it on the first tick, so it
            // acts as a one-shot that fades the cut-in out after showTime seconds.
            _timeSpanSubscription = Observable.Interval(TimeSpan.FromSeconds(showTime)).Subscribe(n => {
                _timeSpanSubscription?.Dispose();
                _timeSpanSubscription = null;
                _selectedCode = -1;
                _shikihimeComment.SetLocalScaleZero();
                _cutInOut.StartFadeOut(0.25f, new Vector2(-1024f, _cutInOut.transform.GetRectTransform().anchoredPosition.y));
            });
        }

        /// <summary>
        /// Does nothing when no cut-in is recorded. Otherwise it clears the panel instantly, as
        /// CutinFaceScene does before showing a new face.
        /// </summary>
        void HideFaceSceneScene() {
            if (_selectedCode == -1) {
                return;
            }
            _selectedCode = -1;
            _shikihimeComment.SetLocalScaleZero();
            _cutInOut.FadeOutNoTime(new Vector2(-1024f, _cutInOut.transform.GetRectTransform().anchoredPosition.y));
            _cutInOut.ClearChild();
        }

        void SetShikihimeComment(string name, string message)
        {
            // The balloon shifts right by 130 when the season button is visible, from x 354.6 to
            // 484.6, with y kept at 342.7.
            if (_seasonEventButton.gameObject.activeSelf)
            {
                _shikihimeComment.GetRectTransform().anchoredPosition = new Vector2(354.6f + 130f, 342.7f);
            }
            else
            {
                _shikihimeComment.GetRectTransform().anchoredPosition = new Vector2(354.6f, 342.7f);
            }
            // Relies on child objects named "JobNameText" and "CommentText" under the balloon.
            _shikihimeComment.FindDeep("JobNameText").GetComponent<Text>().text = name;
            _shikihimeComment.FindDeep("CommentText").GetComponent<Text>().text = message;
            _shikihimeComment.Open();
        }

        public void OnClickOtherButton() {
            OpenOtherWindow();
        }

		public void OnClickNoticeButton() {
			OpenNoticeWindow();
        }
		
        public void OnClickExpeditionButton() {
            // The voice is fetched asynchronously while the world map load starts right away, so
            // the two run side by side.
            VoiceMasterVO.LoadVoice(2, 0, 0, voice => {
                SoundManager.Instance.PlayVoice(voice.voice_path);
            });
            WorldMapSceneController.Load();
        }

        public void OnClickRaidButton() {
            SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen(Scenes.Matching.RaidMenuScreen.Menu.TODAY_BOSS_LIST);
        }

        public void OnClickTowerButton() {
            TowerMapSceneController.Load();
        }

        void OpenOtherWindow() {
			var window = Instantiate(_OtherWindowPrefab).GetComponent<OtherWindow>();
			// The window gets the return-to-own-garden handler.
			window.Init(OnClickReturnMyGardenButton);
			WindowManager.OpenWithModal(window);
		}
        
        void OpenNoticeWindow()
        {
            // Records the last-seen time for notices before opening the notice list in the web
            // view.
            SavableSingleton<LoginID>.Instance.TouchLastSeenInformationAt();
            App.webView.Show(ServerConfig.Instance.siteHost + "/informations", "お知らせ一覧");
        }
		
        public void OnClickPresentBoxButton()
        {
            // The present box is refreshed from the server before the window is created.
            App.proxy.presentBoxProxy.UpdatePresentBox(()=> {
                var window = Instantiate(_presentBoxWindowPrefab).GetComponent<PresentBoxWindow>();
                window.Initialize();
                WindowManager.OpenWithModal(window);
            });
        }

		/// <summary>
		/// Screenshot mode. It hides the overlay and the garden UI. In the own garden it shows the
		/// player's display ID, plus the tweet button when a Twitter login is possible. A visited
		/// garden shows an empty text. GardenManager holds ShowAllUI as its callback to leave this
		/// mode.
		/// </summary>
		public void HideAllUI()
		{
			_isHideAllUI = true;
            _screenShotModeText.gameObject.SetActive(true);
            SceneLoader.Instance.mainOverlayGO.SetActive(false);
            if (_isMyGarden)
            {
                _myGardenUIGO.SetActive(false);
                _screenShotModeText.text = $"ID：{App.core.playerVO.display_id}";
                if (SavableSingleton<LoginID>.Instance.CanLoginTwitter())
                {
                    _screenShotTweetButtonGO.SetActive(true);
                }
            }
            else
            {
                _otherGardenUIGO.SetActive(false);
                _screenShotModeText.text = string.Empty;
            }
            
            if (_gardenBattleManager != null)
            {
                _gardenBattleManager.HideShadow();
            }
		}

		public void ShowAllUI()
		{
			// This guard keeps calls made outside screenshot mode, such as while editing, from
			// turning the overlay and garden UI back on.
			if (!_isHideAllUI) return;
            _isHideAllUI = false;
            _screenShotModeText.gameObject.SetActive(false);
            _screenShotTweetButtonGO.SetActive(false);
			SceneLoader.Instance.mainOverlayGO.SetActive(true);
            if (_isMyGarden)
            {
                _myGardenUIGO.SetActive(true);
            }
            else
            {
                _otherGardenUIGO.SetActive(true);
            }

            if (_gardenBattleManager != null)
            {
                _gardenBattleManager.ShowShadow();
            }
		}

        /// <summary>
        /// Passed to GardenManager as the scroll callback in the own garden.
        /// </summary>
        public void OnScrollGarden() {
            if (_nextChallengeBalloon.gameObject.activeSelf)
            {
                CloseNextChallengeBalloon();
            }
        }

		/// <summary>
		/// The regular bonus is the first entry with an empty image_name. If it is missing or
		/// cannot be received, the event check and greeting run straight away. canReceive is
		/// cleared before the window opens, so a later call will not show it again.
		/// </summary>
		void OpenLoginBonusWindow()
        {
            var loginBonusVO = App.core.loginBonusVOs.Where(a => a.master.image_name == string.Empty).FirstOrDefault();
            if (loginBonusVO == null || !loginBonusVO.canReceive)
            {
				EventCheck(CutinNpcFaceSceneAfterLogin);
                return;
            }
            loginBonusVO.canReceive = false;

            var window = Instantiate(_loginBonusWindowPrefab).GetComponent<LoginBonusWindow>();
            window.Initialize(loginBonusVO, () =>
            {
                EventCheck(() =>
                {
                    // While tutorial 202 is still locked, the tutorial plays instead of the
                    // greeting.
                    if (!App.core.playerVO.IsUnlockTutorial(202))
                    {
                        // Set before the tutorial is requested and reset in the proxy's second
                        // callback.
                        TutorialPlayer.Instance.SetNotTouchModal(true);
                        AppProxy.Instance.tutorialProxy.Show(202
                                                             , tutorialVO =>
                                                             {
                                                                 TutorialPlayer.Instance.Init(tutorialVO);
                                                             }, () =>
                                                             {
                                                                 TutorialPlayer.Instance.SetNotTouchModal(false);
                                                             });
                    }
                    else
                    {
                        CutinNpcFaceSceneAfterLogin();
                    }
                });
            });
            WindowManager.OpenWithModal(window);
        }

		/// <summary>
		/// With a GardenEventBase present, that component decides when the action runs; without one
		/// it runs immediately.
		/// </summary>
		void EventCheck(Action action)
		{
			var gardenEventBase = GetComponent<GardenEventBase>();
			if (gardenEventBase == null)
			{
				action();
			}
			else
			{
				gardenEventBase.EventCheck(action);
			}
		}

        /// <summary>
        /// Loads the image bundle first, then opens the screen with it as a texture. Closing the
        /// screen sets the flag that releases the regular login bonus window.
        /// </summary>
        void OpenLimitedLoginBonusScreen(LoginBonusVO limitedLoginBonusVO)
        {
            SceneLoader.Instance.LoadAssetBundleAsync(limitedLoginBonusVO.master.image_path, asset => 
            {
                var limitedLoginBonusScreen = Instantiate(_limitedLoginBonusScreenPrefab).GetComponent<LimitedLoginBonusScreen>();
                limitedLoginBonusScreen.Initialize(limitedLoginBonusVO, () =>
                {
                    _isOpenedLimitedLoginBonusScreen = true;
                }, (Texture2D)asset);
                ScreenManager.Open(limitedLoginBonusScreen, false, true, true, false);
            });
        }

        /// <summary>
        /// Runs only after a login. It uses the NPC picked in LoadMyGarden, a voice kind chosen by
        /// time of day, face variant 1 and a 12 second display. Because it is not a shikihime
        /// cut-in, no comment balloon opens.
        /// </summary>
        void CutinNpcFaceSceneAfterLogin()
        {
			if (!_isLogin) return;
			
            var kindValue = SelectVoiceKindValueByTime();
            VoiceMasterVO.LoadVoiceAndNpcGameObject(11, kindValue, _pickedNPC.code, 1, (voice, faceScene) => {
                CutinFaceScene(false, _pickedNPC.code, _pickedNPC.FaceScenePath(1), _pickedNPC.name.ToString(), voice.message, 12f);
                SoundManager.Instance.PlayVoice(voice.voice_path);
            });
        }

        /// <summary>
        /// Hours 6–9 give 1, hour 12 gives 2, hours 19–23 and 0 give 3, and all others give 0. For
        /// example 07:30 gives 1, 12:45 gives 2, 00:30 gives 3 and 15:00 gives 0.
        /// </summary>
        int SelectVoiceKindValueByTime()
        {
            var hour = App.Now.Hour;
            if (hour >= 6 && hour < 10) return 1;
            if (hour >= 12 && hour < 13) return 2;
            if (hour >= 19 || hour < 1) return 3;
            return 0;
        }
		
		void OpenComebackCampaignScreen()
        {
			// Without a login the campaign is skipped, but the flag must still be set or
			// OpenLimitedLoginBonusScreenAsync would wait forever.
			if (!_isLogin)
			{
				_isOpenedCampaignScreen = true;
				return;
			}
			
            // With status 1 the image bundle loads and the screen opens. The flag is set only when
            // that screen closes, so the later popups wait behind it.
            if (App.core.playerVO.comeback_campaign_status == 1)
            {
                SceneLoader.Instance.LoadAssetBundleAsync(App.core.gameInfoVO.comeback_campaign_image_path, asset => 
                {
                    var comebackCampaignScreen = Instantiate(_comebackCampaignScreenPrefab).GetComponent<ComebackCampaignScreen>();
                    comebackCampaignScreen.Initialize(() =>
                    {
                        _isOpenedCampaignScreen = true;
                    }, (Texture2D)asset);
                    ScreenManager.Open(comebackCampaignScreen, false, false, true, false);
                });
            }
			else
			{
				_isOpenedCampaignScreen = true;
			}
        }

		/// <summary>
		/// Polls once per frame until both the login bonus data and the campaign screen are done.
		/// The limited bonus used is the last entry with a non-empty image_name.
		/// </summary>
		IEnumerator OpenLimitedLoginBonusScreenAsync()
		{
			while (!_isLoadLoginBonus || !_isOpenedCampaignScreen)
				yield return null;

            // If there is none, the flag is set at once so the regular login bonus window can
            // proceed.
            var limitedLoginBonusVO = App.core.loginBonusVOs.Where(a => a.master.image_name != string.Empty).LastOrDefault();
            if (limitedLoginBonusVO != null)
            {
                OpenLimitedLoginBonusScreen(limitedLoginBonusVO);
            }
            else
            {
                _isOpenedLimitedLoginBonusScreen = true;
            }
		}

		/// <summary>
		/// Polls once per frame, and then OpenLoginBonusWindow ends the chain with the event check
		/// and greeting.
		/// </summary>
		IEnumerator OpenLoginBonusWindowAsync()
		{
			while (!_isOpenedLimitedLoginBonusScreen)
				yield return null;

			OpenLoginBonusWindow();
		}

        /// <summary>
        /// Edit mode hides the overlay and the garden UI, and swaps the start button for the
        /// in-edit controls.
        /// </summary>
        public void OnClickStartGardenEditButton() {
            _gardenManager.enableEdit = true;
            _openGardenWindowTabGO.SetActive(true);
            _startEditGardenButtonGO.SetActive(false);
            _inEditGardenButtonGO.SetActive(true);
            SceneLoader.Instance.mainOverlayGO.SetActive(false);
            _myGardenUIGO.SetActive(false);
            
            if (_gardenBattleManager != null)
            {
                _gardenBattleManager.HideShadow();
            }
        }
        
        /// <summary>
        /// Building positions are synced into the data before saving. The edit UI is restored only
        /// in the save callback, while the shadow is shown again straight away.
        /// </summary>
        public void OnClickEndGardenEditButton() {
            _gardenManager.UpdateGardenBuildingPos();            
            App.proxy.gardenProxy.Save(() => {
                _gardenManager.CloseHaveBuildingWindow();
                _gardenManager.enableEdit = false;
                _openGardenWindowTabGO.SetActive(false);
                _startEditGardenButtonGO.SetActive(true);
                _inEditGardenButtonGO.SetActive(false);
                _gardenManager.SetAllBuildingUnSelected();
                SceneLoader.Instance.mainOverlayGO.SetActive(true);
                _myGardenUIGO.SetActive(true);
            }, false);
            
            if (_gardenBattleManager != null)
            {
                _gardenBattleManager.ShowShadow();
            }
        }

        /// <summary>
        /// A player with guild_id 0 sees invitations or a guild search; any other player loads
        /// their guild.
        /// </summary>
        public void OnClickGuildButton()
        {
            if (App.core.playerVO.guild_id == 0)
            {
                GetInvitations();
            }
            else
            {
                LoadMyGuild();
            }
        }

        /// <summary>
        /// The guild screen opens only if the server's guild is active and still lists this player.
        /// Otherwise the local guild info and hunting status are reset and a dialog opens whose
        /// confirm button shows invitations.
        /// </summary>
        void LoadMyGuild()
        {
            App.proxy.guildProxy.Load(App.core.playerVO.guild_id, guildVO => {
                // ギルド消されてたら自分の情報を更新する
                if (guildVO.guild_member_vos.Exists(a => a.player_vo.id == App.core.playerVO.id) && guildVO.active)
                {
                    var guildScreen = Instantiate(_guildScreenPrefab).GetComponent<GuildScreen>();
                    guildScreen.Initialize(guildVO);
                    ScreenManager.Open(guildScreen, true, false, true, true);
                }
                else {
                    App.core.playerVO.UpdateGuildInfo(0, "未所属");
                    App.core.huntingStatus = 0;
                    SetHuntingStatusIcon();
                    var window = ConfirmWindow.Build("確認", "所属していた同盟を脱退しました", GetInvitations, "閉じる");
                    WindowManager.Open(window);
                }
            });
        }

        /// <summary>
        /// With no invitations, random guilds are fetched for the search screen; otherwise the
        /// invited guild screen opens.
        /// </summary>
        void GetInvitations()
        {
            App.proxy.guildProxy.GetInvitaitons(guildVOs => {
                if (guildVOs.Count == 0)
                {
                    App.proxy.guildProxy.PickRandom(randomGuildVOs => {
                        var searchGuild = Instantiate(_searchGuildScreenPrefab).GetComponent<SearchGuildScreen>();
                        searchGuild.Init(randomGuildVOs);
                        ScreenManager.Open(searchGuild, true, true, true, true);
                    });
                }
                else {
                    var invitedGuildScreen = Instantiate(_invitedGuildScreenPrefab).GetComponent<InvitedGuildScreen>();
                    invitedGuildScreen.Initialize(guildVOs);
                    ScreenManager.Open(invitedGuildScreen, true, true, true, true);
                }
            });
        }

        public void OnClickHyakkiButton()
        {
            SceneLoader.Instance.mainOverlay.OnClickSpeedRunButton();
        }
        
        /// <summary>
        /// Closes the next-challenge balloon first, so it and the event map balloon are not open
        /// together.
        /// </summary>
        public void OnClickEventButton() {
            if(_nextChallengeBalloon.gameObject.activeSelf)
            {
                CloseNextChallengeBalloon();
            }
            _eventMapBalloon.OpenBalloon();
        }

        /// <summary>
        /// The own garden is saved before leaving so layout edits are kept. A visited garden is
        /// left directly.
        /// </summary>
        public void OnClickOtherGardenButton() {
            if(_isMyGarden)
            {
                _gardenManager.UpdateGardenBuildingPos(); 
                App.proxy.gardenProxy.Save(ToOtherGarden, true);
            }
            else
            {
                ToOtherGarden();
            }
        }
		
        /// <summary>
        /// Works as a toggle: a click while the balloon is open only closes it. Opening it swaps
        /// the button sprite to the close sprite, and CloseNextChallengeBalloon swaps it back.
        /// </summary>
        public void OnClickNextChallengeButton(bool onInitialize = false)
        {
            if(_nextChallengeBalloon.gameObject.activeSelf)
            {
                CloseNextChallengeBalloon();
                return;
            }

            var quest = App.core.playerVO.next_challenge_quest;
            if (quest == null)
            {
                if (!onInitialize)
                {
                    var window = ConfirmWindow.Build("確認", "現在挑戦可能な「次の挑戦」が存在しません。", onConfirmClick: null, closeButtonText: "閉じる");
                    WindowManager.OpenWithModal(window);
                }
                return;
            }
            _nextChallengeBalloon.Initialize(quest, 
                                             OnClickHyakkiButton, 
                                             CloseNextChallengeBalloon);
            _nextChallengeBalloon.gameObject.SetActive(true);
            _nextChallengeButtonImage.sprite = _closeNextChallengeSprite;
        }

        public void CloseNextChallengeBalloon() {
            _nextChallengeButtonImage.sprite = _openNextChallengeSprite;
            _nextChallengeBalloon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every bingo master available now gets an entry. Ones the server returned no data for get
        /// an empty one. For example, with masters 3 and 5 available and server data for 5, an
        /// empty entry for 3 is added and the list is ordered 3, 5. Images are loaded in that order
        /// before the screen opens.
        /// </summary>
        public void OnClickBingoButton() {
            App.proxy.bingoProxy.LoadBingos((bingoVOs, resultItemVOs, badge) => {
                var allBingoMasterCodeList = MasterVO.Instance.BingoMasterVOs.Where(master => master.IsAvailable(App.Now)).Select(a => a.code).ToList();
                var currentBingoMasterCodeList = bingoVOs.Select(a => a.bingo_code).ToList();
                foreach (var code in allBingoMasterCodeList)
                {
                    if (!currentBingoMasterCodeList.Contains(code))
                    {
                        var bingoVO = App.proxy.bingoProxy.BuildEmptyBingoVO(code);
                        bingoVOs.Add(bingoVO);
                    }
                }
                if (bingoVOs.Count == 0)
                {
                    var window = ConfirmWindow.Build("確認", "現在開催中のビンゴはありません。", onConfirmClick: null, closeButtonText: "閉じる");
                    WindowManager.OpenWithModal(window);
                    return;
                }
                bingoVOs = bingoVOs.OrderBy(a => a.bingo_code).ToList();
                var paths = bingoVOs.Select(vo => vo.master.image_path).ToList();

                SceneLoader.Instance.LoadAssetBundlesAsync(paths, assets => {
                    var screen = Instantiate(_bingoScreenPrefab).GetComponent<BingoScreen>();
                    screen.Initialize(bingoVOs, resultItemVOs, badge, assets);
                    ScreenManager.Open(screen, false, true, true, true);
                });
            });
        }

        /// <summary>
        /// With force true the screen opens even when no hunt is running, and then isDungeon is
        /// false. A hunting group code other than 1 counts as a dungeon. All open screens close
        /// before this one opens.
        /// </summary>
        public void OpenGuildHuntScreen(bool force = false) {
            App.proxy.huntingProxy.Load(App.core.lastBattledHuntingGroupCode, (huntingVO, nextStatus, lastHuntingVO) => {
                if (huntingVO == null && !force)
                {
                    var window = ConfirmWindow.Build("確認", "現在開催されている同盟戦はありません", onConfirmClick: null, closeButtonText: "閉じる");
                    WindowManager.OpenWithModal(window);
                    return;
                }

                var screen = Instantiate(_huntScreenPrefab).GetComponent<GuildHuntScreen>();

                var isDungeon = huntingVO != null && huntingVO.hunting_group_code != 1;
                screen.Initialize(huntingVO, nextStatus, isDungeon, lastHuntingVO);
                ScreenManager.CloseAllScreen();
                ScreenManager.Open(screen, true, false, true, true);
            });
        }

        /// <summary>
        /// Goes through DummySceneController, hiding the overlay first, then loads another garden
        /// with the default player id.
        /// </summary>
        void ToOtherGarden() {
			DummySceneController.Load(() => SceneLoader.Instance.mainOverlayGO.SetActive(false), () => LoadOtherGarden());
        }

		public void OnClickReturnMyGardenButton ()
		{
			DummySceneController.Load(() => SceneLoader.Instance.mainOverlayGO.SetActive(false), () => LoadMyGarden());
		}

        /// <summary>
        /// The tweet button is hidden so it is not in the screenshot, and the tweet callback shows
        /// it again.
        /// </summary>
        public void OnClickTweetButton()
        {
            _screenShotTweetButtonGO.SetActive(false);
            ScreenShotTweetManager.Instance.TakeScreenShot();
            ScreenShotTweetManager.Instance.ScreenShotTweet(App.core.gameInfoVO.garden_tweet_text, string.Empty, () => _screenShotTweetButtonGO.SetActive(true));
        }

		/// <summary>
		/// Releases this controller's subscriptions first, then lets GardenManager clean up.
		/// </summary>
		protected override void OnQuitCompleteLocal()
		{
			Dispose();
			_gardenManager.OnQuitCompleteLocal();
		}
		
		/// <summary>
		/// Besides releasing subscriptions and modules, this resets the cut-in state and moves the
		/// panel off screen, so a pending cut-in does not remain visible.
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			_eventMapBalloon.Dispose();
            _timeSpanSubscription?.Dispose();
            _timeSpanSubscription = null;
            _guildBadgeSubscription?.Dispose();
            _guildBadgeSubscription = null;
            _guildButtonSubscription?.Dispose();
            _guildButtonSubscription = null;
            _bannerModule.Dispose();

            _selectedCode = -1;
            _shikihimeComment.SetLocalScaleZero();
            _cutInOut.FadeOutNoTime(new Vector2(-1024f, _cutInOut.transform.GetRectTransform().anchoredPosition.y));
		}
	}
}
