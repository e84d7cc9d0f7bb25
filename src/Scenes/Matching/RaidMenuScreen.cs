/*
 * Hub screen for raids that switches between three boss lists (by raid kind) and a room list. It
 * chains the screens for creating or joining a room. A ReactiveProperty counts down to the next
 * daily reset each frame and drives the countdown label; when the countdown crosses zero, the raid
 * list is reloaded and Initialize runs again with the current menu. _currentMenu records which tab
 * button shows the selected sprite, and SwitchShowBossType keeps that invariant. Initialize must
 * run before the tab handlers, since they read _raidMasterVOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.Util;
using Jalriren.VO;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
	public class RaidMenuScreen : ScreenBase
	{
		[SerializeField]
		private Image _todayBossButtonImage;

		[SerializeField]
		private Image _normalBossButtonImage;

		[SerializeField]
		private Image _RoomButtonImage;
		
		[SerializeField]
		private Image _EventBossButtonImage;

		[SerializeField]
		private Text _nextUpdateText;

		[SerializeField]
		private BossListModule _bossList;

		[SerializeField]
		private RoomListModule _roomList;

		[SerializeField]
		private Text _currentAPText;

		[SerializeField]
		private GameObject _roomExistExclamationGO;

		[SerializeField]
		private GameObject _raidBossRewardScreen;

		[SerializeField]
		private GameObject _raidPartySelectScreen;

		[SerializeField]
		private GameObject _recruitRoomScreen;

		[SerializeField]
		private GameObject _joinRoomScreen;

		[SerializeField]
		private Sprite _selectedFrame;

		[SerializeField]
		private Sprite _contentFrame;

		[SerializeField]
		private GameObject _eventButton;

		[SerializeField]
		private Sprite _eventSelectedFrame;

		[SerializeField]
		private Sprite _eventContentFrame;

		[SerializeField]
		private GameObject _filterScreen;

		[SerializeField]
		private GameObject _secretRoomKeyScreenPrefab;

		/// <summary>
		/// Accumulated each frame and reset in Initialize; nothing shown here reads it.
		/// </summary>
		private float _sec = 0;

		/// <summary>
		/// Remaining seconds until the daily update; values at or below zero display as 00:00.
		/// </summary>
		private ReactiveProperty<float> _nextUpdateSec = new ReactiveProperty<float>(0);

		private List<RaidMasterVO> _raidMasterVOs;

		/// <summary>
		/// Values start at 1, so default(Menu) is 0, which is no tab; Initialize relies on that to
		/// force a rebuild.
		/// </summary>
		public enum Menu
		{
			TODAY_BOSS_LIST = 1,
			NORMAL_BOSS_LIST,
			ROOM_LIST,
			EVENT_BOSS_LIST
		}

		private Menu _currentMenu;

		public override Action onReturnClick
		{
			get
			{
				// Clears the room list and restores the overlay's content buttons (when returning
				// to the Garden scene), which Awake hid.
				return () =>
				{
					_roomList.ClearRoomList();
					if (SceneLoader.Instance.currentSceneName.Equals("Garden"))
						SceneLoader.Instance.mainOverlay.ShowContentListButtons();
					base.onReturnClick();
				};
			}
		}
		public override bool tapModalToClose
		{
			get { return false; }
		}

		private void Awake()
		{
			_nextUpdateSec
				.Select(a => a <= 0 ? "00:00" : Utils.ConvertSecToTimeString(a))
				.Select(a => "更新 " + a)
				.SubscribeToText(_nextUpdateText);

			SceneLoader.Instance.mainOverlay.HideContentListButtons();
		}

		private IDisposable _roomExistSubscription;
		private void Update()
		{
			_sec += Time.deltaTime;

			_nextUpdateSec.Value -= Time.deltaTime;
			// The window from -100 to 0 catches the first frame past zero even with a large
			// deltaTime. After the reset to -100 the value keeps falling below -100, so the reload
			// fires once per Initialize.
			if (-100 < _nextUpdateSec.Value && _nextUpdateSec.Value < 0)
			{
				UpdateTodayRaid();
				// Update内で繰り返されないよう、とんでもなく小さい数にしておく
				_nextUpdateSec.Value = -100f;
			}
		}

		public void Initialize(List<RaidMasterVO> raidMasterVOs,
			Menu menu,
			int code = 0,
			RaidMasterVO.Difficulty difficulty = RaidMasterVO.Difficulty.EASY)
		{
			_raidMasterVOs = raidMasterVOs;
			// Called again by UpdateTodayRaid with the same menu, so the current menu is cleared
			// first to let SwitchShowBossType rebuild the list with the new data.
			if (menu == _currentMenu)
				_currentMenu = default(Menu);
			SwitchShowBossType(menu, code, difficulty);
			CreateSubscription();
			_sec = 0;
			_nextUpdateSec.Value = Utils.GetNextDaySec();

			// When the player hasn't unlocked this tutorial, touches are blocked until the
			// tutorial's close callback lifts the block.
			if (!App.core.playerVO.IsUnlockTutorial(108))
			{
				TutorialPlayer.Instance.SetNotTouchModal(true);
				AppProxy.Instance.tutorialProxy.Show(108, tutorialVO =>
				{
					TutorialPlayer.Instance.Init(tutorialVO);
				}, () => TutorialPlayer.Instance.SetNotTouchModal(false));
			}

			// イベント協力戦のデータが降りてきていたらボタンを有効にする
			bool isShow = true;
			// The event tab is hidden when no entry has kind 3.
			if (raidMasterVOs.FindAll(a => a.kind == 3).Count() == 0)
			{
				isShow = false;
			}
			_eventButton.SetActive(isShow);
		}

		public void UpdateTodayRaid()
		{
			// The reload reuses the current tab, so Initialize clears _currentMenu and the same
			// tab is rebuilt with fresh data.
			App.proxy.matchingProxy.LoadOpenPossibleEnemyList(raidMasterVOs =>
			{
				this.Initialize(raidMasterVOs, this._currentMenu);

				var window = ConfirmWindow.Build("確認", "本日の協力戦が更新されました", null, "閉じる");
				WindowManager.OpenWithModal(window, true);
			});
		}

		/// <summary>
		/// Re-selecting the active tab is a no-op. The first switch restores the previous tab's
		/// unselected sprite. Its default branch covers the no-tab state of 0 and resets the today
		/// button, which is the first tab.
		/// </summary>
		private void SwitchShowBossType(Menu menu, int code = 0, RaidMasterVO.Difficulty difficulty = RaidMasterVO.Difficulty.EASY)
		{
			if (menu == _currentMenu)
				return;

			switch (_currentMenu)
			{
				case Menu.TODAY_BOSS_LIST:
					_todayBossButtonImage.sprite = _contentFrame;
					break;
				case Menu.NORMAL_BOSS_LIST:
					_normalBossButtonImage.sprite = _contentFrame;
					break;
				case Menu.ROOM_LIST:
					_RoomButtonImage.sprite = _contentFrame;
					break;
				case Menu.EVENT_BOSS_LIST:
					_EventBossButtonImage.sprite = _eventContentFrame;
					break;
				default:
					_todayBossButtonImage.sprite = _contentFrame;
					break;
			}

			_currentMenu = menu;

			// Boss tabs hide and clear the room list before filtering by kind (1 today, 2 normal,
			// 3 event). Only the event tab passes true as the boss list's last argument.
			switch (_currentMenu)
			{
				case Menu.TODAY_BOSS_LIST:
					_roomList.gameObject.SetActive(false);
					_bossList.gameObject.SetActive(true);
					_todayBossButtonImage.sprite = _selectedFrame;
					List<RaidMasterVO> todayRaidMasterVOs = _raidMasterVOs.Where(vo => vo.kind == 1)
						.ToList();
					_roomList.ClearRoomList();
					_bossList.Initialize(todayRaidMasterVOs, OnClickDifficultyCallBack, code, difficulty, false);
					break;
				case Menu.NORMAL_BOSS_LIST:
					_roomList.gameObject.SetActive(false);
					_bossList.gameObject.SetActive(true);
					_normalBossButtonImage.sprite = _selectedFrame;
					List<RaidMasterVO> normalRaidMasterVOs = _raidMasterVOs.Where(vo => vo.kind == 2)
					.ToList();
					_roomList.ClearRoomList();
					_bossList.Initialize(normalRaidMasterVOs, OnClickDifficultyCallBack, code, difficulty, false);
					break;
				case Menu.ROOM_LIST:
					_RoomButtonImage.sprite = _selectedFrame;
					_bossList.gameObject.SetActive(false);
					_roomList.gameObject.SetActive(true);
					_roomList.Initialize(this.OnClickRoomCallBack);
					break;
				// 2016/07/07 v1.1.0 イベント協力戦実装に伴う追加 
				case Menu.EVENT_BOSS_LIST:
                    _roomList.gameObject.SetActive(false);
					_bossList.gameObject.SetActive(true);
					_EventBossButtonImage.sprite = _eventSelectedFrame;
					List<RaidMasterVO> eventRaidMasterVOs = _raidMasterVOs.Where(vo => vo.kind == 3)
						.ToList();
					_roomList.ClearRoomList();
					_bossList.Initialize(eventRaidMasterVOs, OnClickDifficultyCallBack, code, difficulty, true);
					break;
			}
		}

		public void OnClickTodayBossList()
		{
			SwitchShowBossType(Menu.TODAY_BOSS_LIST);
		}

		public void OnClickNormalBossList()
		{
			SwitchShowBossType(Menu.NORMAL_BOSS_LIST);
		}

		public void OnClickRoomList()
		{
			SwitchShowBossType(Menu.ROOM_LIST);
		}

		// 2016/07/07 v1.1.0 イベント協力戦実装に伴う追加
		/// <summary>
		/// イベント協力戦ボタン
		/// </summary>
		public void OnClickEventBossList()
		{
			SwitchShowBossType(Menu.EVENT_BOSS_LIST);
		}
		
		/// <summary>
		/// 難易度が選択された時に呼ばれるコールバック
		/// </summary>
		/// <param name="raidMasterVO"></param>
		/// <param name="difficulty"></param>
		public void OnClickDifficultyCallBack(RaidMasterVO raidMasterVO, int difficulty)
		{
			// Difficulty pick opens the reward screen, whose next button continues in
			// OnClickNextButtonCallBack.
			RaidBossRewardScreen raidBossRewardScreen = Instantiate(_raidBossRewardScreen)
				.GetComponent<RaidBossRewardScreen>();
			raidBossRewardScreen.Initialize(raidMasterVO, difficulty, this.OnClickNextButtonCallBack);
			ScreenManager.Open(raidBossRewardScreen);
		}

		/// <summary>
		/// 次へボタンを押したときに遷移するコールバック
		/// </summary>
		/// <param name="raidMasterVO"></param>
		/// <param name="difficulty"></param>
		public void OnClickNextButtonCallBack(RaidMasterVO raidMasterVO, int difficulty, bool displayAvatarBonus, string secretKey = "")
		{
			// Host path: party select, then Create on the server. The chosen party and raid group
			// are stored globally only after the server accepts, and then the recruit screen
			// opens.
			RaidPartySelectScreen raidpPartySelectScreen = Instantiate(_raidPartySelectScreen)
				.GetComponent<RaidPartySelectScreen>();
			raidpPartySelectScreen.Initialize(raidMasterVO, displayAvatarBonus, 
				(PartyVO selectedPartyVO) => 
				{
					App.proxy.matchingProxy.Create(raidMasterVO, difficulty, selectedPartyVO.index, secretKey, 
					(MatchingVO matchingVO) => 
					{
						App.core.selectedPartyVOs.Clear();
						App.core.selectedPartyVOs.Add(selectedPartyVO);
						App.core.selectedPartyKind = raidMasterVO.group_code;
						RecruitRoomScreen recruitRoomScreen = Instantiate(_recruitRoomScreen)
							.GetComponent<RecruitRoomScreen>();
						recruitRoomScreen.Initialize(matchingVO, raidMasterVO);
						ScreenManager.Open(recruitRoomScreen);
					});
				});
			ScreenManager.Open(raidpPartySelectScreen);
		}

		/// <summary>
		/// 部屋一覧から協力者として進んだ時のコールバック
		/// </summary>
		/// <param name="matchingVO"></param>
		private void OnClickRoomCallBack(MatchingVO matchingVO)
		{
			// Member path, reached from the room list and the secret-key screen.
			RaidPartySelectScreen raidpPartySelectScreen = Instantiate(_raidPartySelectScreen)
				.GetComponent<RaidPartySelectScreen>();
			raidpPartySelectScreen.Initialize(matchingVO, matchingVO.hasBonusDrop(),
				(PartyVO selectedPartyVO) =>
				{
					App.proxy.matchingProxy.Join(matchingVO, selectedPartyVO.index,
					(MatchingVO argMatchingVO) => {
						App.core.selectedPartyVOs.Clear();
						App.core.selectedPartyVOs.Add(selectedPartyVO);
						// The raid master is looked up by the room's raid_code because the join
						// callback only carries a MatchingVO.
						RaidMasterVO raidMasterVO = MasterVO.Instance.RaidMasterDic[matchingVO.raid_code];
						App.core.selectedPartyKind = raidMasterVO.group_code;
						JoinRoomScreen joinRoomScreen = Instantiate(_joinRoomScreen)
							.GetComponent<JoinRoomScreen>();
						joinRoomScreen.Initialize(argMatchingVO);
				
						ScreenManager.Open(joinRoomScreen);
					}, (WWW www) => 
					{
						if (string.IsNullOrEmpty(www.error))
						{
							var jsonData = LitJson.JsonMapper.ToObject(www.text);
							var responseData = jsonData["response"];
							var head = responseData["head"];
							string message = (string) head["message"];
							var window = ConfirmWindow.Build("確認", message, null, "閉じる");
							WindowManager.OpenWithModal(window, true);
						}
						ScreenManager.Return();
					});
				});
			ScreenManager.Open(raidpPartySelectScreen);
		}

		public void OnClickActionPointConfirmButton()
		{
			// The message shows the cost and amount from gameInfoVO; Yes triggers the purchase
			// with an empty success handler.
			YesNoWindow yesNoWindow = YesNoWindow.Build("確認",
				"神霊石" + App.core.gameInfoVO.paid_ap_power + "個を消費して\nスタミナ" +
				App.core.gameInfoVO.paid_ap + "を回復しますか？",
				() => { 
					    App.proxy.paymentShopProxy.BuyAP(() => {}, null); 
				}, null,
				"はい", "いいえ", true);
			WindowManager.OpenWithModal(yesNoWindow, true);
		}

		/// <summary>
		/// フィルターボタン
		/// </summary>
		public void OnClickFilterButton()
		{
			RaidFilterScreen raidFilterScreen = Instantiate(_filterScreen).GetComponent<RaidFilterScreen>();
			// After the filter is saved, the room list is rebuilt so it reflects the new filter.
			raidFilterScreen.Initialize(_raidMasterVOs, () => _roomList.Initialize(this.OnClickRoomCallBack));
			WindowManager.OpenWithModal(raidFilterScreen, false);
		}

		/// <summary>
		/// 秘密の部屋ボタン
		/// </summary>
		public void OnClickSecretRoomButton()
		{
			// 表示するscreenを作成
			var go = Instantiate(_secretRoomKeyScreenPrefab) as GameObject;
			var secretRoomKeyScreen = go.GetComponent <SecretRoomKeyScreen>();
			// 参加ボタンを押したときのイベントをセットする
			secretRoomKeyScreen.InitializeAsMember(this.OnClickRoomCallBack);
			ScreenManager.Open(secretRoomKeyScreen, false, false);
		}

		/// <summary>
		/// The badge is set from the current value first, because the subscription only updates it
		/// on later changes.
		/// </summary>
		private void CreateSubscription()
		{
			_bossList.CreateSubscription();
			_roomExistExclamationGO.SetActive(App.core.isExistenceMatchingList.Value);
			_roomExistSubscription = App.core.isExistenceMatchingList.Subscribe(a =>
			{
				_roomExistExclamationGO.SetActive(a);
			});
		}

		/// <summary>
		/// Releases the badge subscription and the child modules' resources before the base
		/// teardown.
		/// </summary>
		protected override void Dispose()
		{
			if(_roomExistSubscription != null) {
				_roomExistSubscription.Dispose();
				_roomExistSubscription = null;
			}
			_bossList.DisposeSubscription();
			_roomList.Dispose();
			base.Dispose();
		}
	}
}
