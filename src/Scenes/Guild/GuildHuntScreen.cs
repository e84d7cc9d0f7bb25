/*
 * Drives the guild hunt screen, which switches between a supply phase and an enemy phase.
 * Initialize and StateChange pick the phase from a HuntingVO status through ChangeModules, and
 * they play a boss-appearance or stamp animation first when the phase has just changed. While the
 * screen is open it registers itself in App.core.currentGuildHuntScreen and opens the guild
 * channel. The close and return hooks undo both. Update redraws the recover button's countdown
 * every frame once a HuntingVO is set. The guild tab reloads data through proxies and swaps in a
 * fresh screen instance.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jalriren.Util;
using Facebook.Unity;
using Scenes.Shared;

namespace Scenes.Guild
{
	public class GuildHuntScreen : ScreenBase
	{
		[SerializeField] private Image _modalImage;
		[SerializeField] private Sprite _supplyPhaseSprite;
		[SerializeField] private Sprite _enemyPhaseSprite;

		[SerializeField] private GuildHuntSupplyModule _supplyModule;
		[SerializeField] private GuildHuntEnemyModule _enemyModule;

		[SerializeField] private GameObject _messageListGO;
		[SerializeField] private GameObject _huntingMessageListItemPrefab;

		[SerializeField] private GuildTab _guildTab;
		[SerializeField] private GameObject _guildScreenPrefab;

		[SerializeField] private GameObject _recoverButtonGO;
		[SerializeField] private GameObject _selectRecoverUnitWindowPrefab;

		[SerializeField] private GameObject _appearAnimationPrefab;

		[SerializeField] GameObject _stampGO;
		[SerializeField] Jalriren.Sound.SEContainer _stampSE;
		
		[SerializeField] GameObject _huntScreenPrefab;

		/// <summary>
		/// Set by Initialize. It chooses the event tab, is passed to the supply module, and lets
		/// HasRecoverItem report true.
		/// </summary>
		private bool _isEvent = false;

		/// <summary>
		/// Cap on live message rows. AddMessage drops the oldest row once the cap is reached.
		/// </summary>
		private const int MAX_MESSAGE_NUM = 30;
		/// <summary>
		/// Full height of the recover gauge's fill, which UpdateRecoverButton scales by the fill
		/// fraction.
		/// </summary>
		public const int BG_ENABLE_HEIGHT = 130;

		/// <summary>
		/// Rows in the order they were added, so index 0 is the oldest message.
		/// </summary>
		private List<HuntingMessageListItem> _messageListItemList = new List<HuntingMessageListItem>();

		/// <summary>
		/// Recomputed every frame by UpdateRecoverButton. OnClickRecoverButton reads it to decide
		/// whether the item option is offered.
		/// </summary>
		private bool _recoverableByTime = false;

		/// <summary>
		/// The clone made for the current stamp animation. OpenConfirmRewardWindow only opens while
		/// it exists, and it is destroyed when that window is closed.
		/// </summary>
		private GameObject _duplicatedStampGO;

		private HuntingVO _huntingVO;

		public HuntingVO huntingVO
		{
			get { return _huntingVO; }
		}

		public GuildHuntSupplyModule guildHuntSupplyModule
		{
			get { return _supplyModule; }
		}
		
		public GuildHuntEnemyModule guildHuntEnemyModule
		{
			get { return _enemyModule; }
		}
		
		public override bool tapModalToClose
		{
			get { return false; }
		}

		/// <summary>
		/// Registration happens before open and is undone before return, paired with onBeforeClose,
		/// so App.core never keeps a reference to a screen that has left.
		/// </summary>
		void Awake()
		{
			this.onBeforeOpen = () =>
			{
				SceneLoader.Instance.mainOverlay.HideContentListButtons();
				
				this.SetScreenAvailable();
			};
			
			this.onBeforeReturn = () =>
			{
				this.UnSetScreenAvailable();
			};
		}


		protected override Action onBeforeClose {
			get {
				return () => {
					this.UnSetScreenAvailable();
				};
			}
		}

		/// <summary>
		/// Opens the channel for the player's guild and publishes this instance so other code can
		/// reach the active hunt screen.
		/// </summary>
		public void SetScreenAvailable()
		{
			App.proxy.fayeProxy.OpenGuildCh(App.core.playerVO.guild_id, null);
			App.core.currentGuildHuntScreen = this;
		}
		
		public void UnSetScreenAvailable()
		{
			App.proxy.fayeProxy.CloseGuildCh();
			App.core.currentGuildHuntScreen = null;
		}

		/// <summary>
		/// nextStatus is the status being moved into. lastVO is a finished copy of the hunting
		/// (lastHuntingVO when given) at the status numerically one below it, so the previous phase
		/// can be shown before the transition plays.
		/// </summary>
		public void Initialize(HuntingVO huntingVO, int nextStatus, bool isEvent = false, HuntingVO lastHuntingVO = null)
		{
			_huntingVO = huntingVO;
			this._isEvent = isEvent;

			HuntingVO lastVO = new HuntingVO();
			if (lastHuntingVO != null) {
				lastVO = HuntingVO.CreateFinishedHuntingVO(lastHuntingVO.hunting_code, nextStatus - 1, lastHuntingVO.messages);
			} else {
				lastVO = HuntingVO.CreateFinishedHuntingVO(huntingVO.hunting_code, nextStatus - 1, huntingVO.messages);
			}

			// HUNTING shows the previous phase, then swaps to the enemy module when the appearance
			// effect ends. HUNTED shows the previous phase and then plays the stamp. Any other
			// status goes straight to huntingVO.
			switch ((HuntingVO.STATUS)nextStatus)
			{
			case HuntingVO.STATUS.HUNTING:
				ChangeModules(lastVO);
				GuildBossAppearanceAnimation anim = Instantiate(_appearAnimationPrefab, this.gameObject.transform).GetComponent<GuildBossAppearanceAnimation>();
				anim.StartEffect(() => {
					ChangeModules(huntingVO);
				});
				break;
			case HuntingVO.STATUS.HUNTED:
				ChangeModules(lastVO);
				StartStampAnimation(huntingVO);
				break;
			default:
				ChangeModules(huntingVO);
				break;
			}
			
			SetMessageWindow(huntingVO);

			var screenKind = _isEvent ? GuildTab.SCREEN_KIND.EVENT : GuildTab.SCREEN_KIND.NORMAL;

			// The tab gets the three navigation callbacks, so the tab the player taps reloads data
			// and opens a fresh screen.
			_guildTab.Initialize((int)screenKind, OpenGuildScreen, OpenGuildHuntScreen, OpenEventGuildHuntScreen);
		}
		
		/// <summary>
		/// Records the global hunting status, which is forced to 0 during cool time. It then shows
		/// exactly one module and the matching background sprite. Unknown statuses fall back to the
		/// supply layout.
		/// </summary>
		private void ChangeModules(HuntingVO huntingVO)
		{
			if (huntingVO.inCoolTime) {
				App.core.huntingStatus = 0;
			} else {
				App.core.huntingStatus = huntingVO.status;
			}

			switch (huntingVO.status)
			{
				case (int)HuntingVO.STATUS.SUPPLYING:
					_supplyModule.gameObject.SetActive(true);
					_enemyModule.gameObject.SetActive(false);
					_modalImage.sprite = _supplyPhaseSprite;
					_supplyModule.InitializeSupplyModule(huntingVO, StateChange, _isEvent);
					break;
				case (int)HuntingVO.STATUS.HUNTING:
					_supplyModule.gameObject.SetActive(false);
					_enemyModule.gameObject.SetActive(true);
					_modalImage.sprite = _enemyPhaseSprite;
					_enemyModule.InitializeEnemyModule(huntingVO);
					break;
				case (int)HuntingVO.STATUS.HUNTED:
					_supplyModule.gameObject.SetActive(false);
					_enemyModule.gameObject.SetActive(true);
					_modalImage.sprite = _enemyPhaseSprite;
					_enemyModule.InitializeEnemyModule(huntingVO);
					break;
				default:
					_supplyModule.gameObject.SetActive(true);
					_enemyModule.gameObject.SetActive(false);
					_modalImage.sprite = _supplyPhaseSprite;
					_supplyModule.InitializeSupplyModule(huntingVO, StateChange, _isEvent);
					break;
			}
		}

		/// <summary>
		/// Rebuilds the message list from scratch, so repeated Initialize calls never duplicate
		/// rows.
		/// </summary>
		private void SetMessageWindow(HuntingVO huntingVO)
		{
			ClearListItems();
			
			foreach(var messageVO in huntingVO.messages)
			{
				AddMessage(messageVO);
			}
		}

		/// <summary>
		/// Each new row is placed first among its siblings, so the newest message shows on top.
		/// With 30 rows already listed, adding one destroys row 0 (the oldest) before the new row
		/// is stored, and the count stays at 30.
		/// </summary>
		public void AddMessage(HuntingMessageVO messageVO)
		{
			HuntingMessageListItem item = Instantiate(_huntingMessageListItemPrefab).GetComponent<HuntingMessageListItem>();
			item.Initialize(messageVO);
			item.transform.SetParent(_messageListGO.transform, false);
			item.transform.SetAsFirstSibling();

			if (_messageListItemList.Count >= MAX_MESSAGE_NUM) {
				Destroy(_messageListItemList[0].gameObject);
				_messageListItemList.RemoveAt(0);
			}
			_messageListItemList.Add(item);
		}

		/// <summary>
		/// Destroys the tracked rows, then any remaining children of the container, and empties the
		/// list.
		/// </summary>
		private void ClearListItems()
		{
			foreach (HuntingMessageListItem item in _messageListItemList)
			{
				Destroy(item.gameObject);
			}
			_messageListGO.transform.DestroyAllChild();
			_messageListItemList.Clear();
		}
		
		/// <summary>
		/// Called by the supply module after a supply succeeds, with the refreshed VO and the
		/// status it had before. Supplying into hunting plays the appearance effect before
		/// switching modules. Reaching hunted plays the stamp. From hunting, both hunted and
		/// supplying play the stamp.
		/// </summary>
		public void StateChange(HuntingVO huntingVO, HuntingVO.STATUS beforeState)
		{
			_huntingVO = huntingVO;
			switch (beforeState)
			{
				case HuntingVO.STATUS.SUPPLYING:
					_supplyModule.UpdateSupplyData(huntingVO);
					if (huntingVO.status == (int)HuntingVO.STATUS.HUNTING) {
						GuildBossAppearanceAnimation anim = Instantiate(_appearAnimationPrefab, this.gameObject.transform).GetComponent<GuildBossAppearanceAnimation>();
						anim.StartEffect(() => {
							ChangeModules(huntingVO);
						});
					} else if (huntingVO.status == (int)HuntingVO.STATUS.HUNTED) {
						StartStampAnimation(huntingVO);
					}
					break;
				case HuntingVO.STATUS.HUNTING:
					if (huntingVO.status == (int)HuntingVO.STATUS.HUNTED) {
						StartStampAnimation(huntingVO);
					} else if (huntingVO.status == (int)HuntingVO.STATUS.SUPPLYING) {
						StartStampAnimation(huntingVO);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Plays a clone of the stamp while CanvasModal.raycast is set. The clone starts
		/// transparent at scale 3 and shrinks to 1 while fading to white over 1.5 s together. The
		/// sound plays when that pair ends. A 0.25 s shake and a 1 s pause follow, about 2.75 s in
		/// all. Then raycast is cleared and the reward window opens.
		/// </summary>
		private void StartStampAnimation(HuntingVO huntingVO)
		{
			CanvasModal.Instance.raycast = true;
			_duplicatedStampGO = (GameObject)Instantiate(_stampGO, _stampGO.transform.parent);
			Image duplicatedStampImage = _duplicatedStampGO.GetComponent<Image>();
			duplicatedStampImage.color = new Color(1f, 1f, 1f, 0f);
			_duplicatedStampGO.transform.localScale = new Vector3(3f, 3f, 1f);
			var scaleTween = _duplicatedStampGO.transform.scaleTo(1.5f, 1f, GoEaseType.QuintIn);
			var fadeTween = duplicatedStampImage.colorTo(1.5f, Color.white);
			var shakeTween = Go.to(_duplicatedStampGO.transform, 0.25f, new GoTweenConfig().shake(new Vector3(0.5f, 0.5f), GoShakeType.Position));
			GoTweenChain chain = new GoTweenChain();

			GoTweenFlow flow = new GoTweenFlow();
			flow.insert(0f, scaleTween);
			flow.insert(0f, fadeTween);
			flow.setOnCompleteHandler(t => _stampSE.PlaySE());

			chain.append(flow);
			chain.append(shakeTween);
			chain.appendDelay(1.0f);
			chain.setOnCompleteHandler(t => {
				t.destroy();
				CanvasModal.Instance.raycast = false;
				OpenConfirmRewardWindow(huntingVO);
			});
			chain.play();
			_duplicatedStampGO.SetActive(true);
		}

		/// <summary>
		/// On close, the modules switch to huntingVO only if the stored status still equals its
		/// status. This keeps a newer state set during the animation from being overwritten.
		/// </summary>
		private void OpenConfirmRewardWindow(HuntingVO huntingVO)
		{
			if (_duplicatedStampGO != null) {
				WindowManager.OpenWithModal(ConfirmWindow.Build("討伐完了", "強敵を討伐しました\n(※討伐報酬は贈り物に送付済みです)", () => {
						if (_huntingVO.status == huntingVO.status) {
							ChangeModules(huntingVO);
						}
						if (_duplicatedStampGO != null) {
							Destroy(_duplicatedStampGO);
						}
				}, "閉じる"), true);
			}
		}

		/// <summary>
		/// Opens the guild screen only if the player is still listed as a member and the guild is
		/// active. Otherwise it resets the player's guild info and hunting status to 0 and shows a
		/// notice.
		/// </summary>
		public void OpenGuildScreen()
		{
			App.proxy.guildProxy.Load(App.core.playerVO.guild_id, (guildVO) => {
				if (guildVO.guild_member_vos.Exists(a => a.player_vo.id == App.core.playerVO.id) && guildVO.active) {
					GuildScreen guildScreen = Instantiate(_guildScreenPrefab).GetComponent<GuildScreen>();
					guildScreen.Initialize(guildVO);
					ScreenManager.CloseAllScreen();
					ScreenManager.Open(guildScreen, true, false, true, true);
				} else {
					App.core.playerVO.UpdateGuildInfo(0, "未所属");
					App.core.huntingStatus = 0;
					ConfirmWindow window = ConfirmWindow.Build("確認", "所属していた同盟を脱退しました", null, "閉じる");
					WindowManager.Open(window, true);
				}
			});
		}

		/// <summary>
		/// Loads group code 1 as a non-event hunt. A null result shows a notice and keeps the
		/// current screen. Otherwise all screens are closed and a new instance is opened.
		/// </summary>
		public void OpenGuildHuntScreen()
		{
			App.proxy.huntingProxy.Load(1, (huntingVO, nextStatus, lastHuntingVO) => {
				if (huntingVO == null) {
					ConfirmWindow window = ConfirmWindow.Build("確認", "現在開催されている同盟戦はありません", null, "閉じる");
					WindowManager.OpenWithModal(window, true);
					return;
				}
				GuildHuntScreen huntScreen = Instantiate(_huntScreenPrefab).GetComponent<GuildHuntScreen>();
				huntScreen.Initialize(huntingVO, nextStatus, false, lastHuntingVO);
				ScreenManager.CloseAllScreen();
				ScreenManager.Open(huntScreen, true, false, true, true);
			});
		}

		/// <summary>
		/// Same flow as OpenGuildHuntScreen, but for the given group code and with isEvent set to
		/// true.
		/// </summary>
		public void OpenEventGuildHuntScreen(int groupCode)
		{
			App.proxy.huntingProxy.Load(groupCode, (huntingVO, nextStatus, lastHuntingVO) => {
				if (huntingVO == null) {
					ConfirmWindow window = ConfirmWindow.Build("確認", "現在開催されている同盟戦はありません", null, "閉じる");
					WindowManager.OpenWithModal(window, true);
					return;
				}
				GuildHuntScreen huntScreen = Instantiate(_huntScreenPrefab).GetComponent<GuildHuntScreen>();
				huntScreen.Initialize(huntingVO, nextStatus, true, lastHuntingVO);
				ScreenManager.CloseAllScreen();
				ScreenManager.Open(huntScreen, true, false, true, true);
			});
		}
		
		void Update()
		{
			if (_huntingVO != null) {
				UpdateRecoverButton();
			}
		}

		/// <summary>
		/// The window is told an item is usable only when one is owned and time alone does not
		/// already allow recovery.
		/// </summary>
		public void OnClickRecoverButton()
		{
			SelectRecoverUnitWindow window = Instantiate(_selectRecoverUnitWindowPrefab).GetComponent<SelectRecoverUnitWindow>();
			bool hasRecoverItem = HasRecoverItem() && !_recoverableByTime;
			window.Initialize(_huntingVO, hasRecoverItem);
			WindowManager.OpenWithModal(window, true);
		}

		/// <summary>
		/// Remaining time equals need_hours_to_revive_hunting_unit taken as seconds, minus elapsed
		/// time rounded down to whole minutes. For example, 90.7 elapsed minutes counts as 90. When
		/// the remaining time is zero or less, it is clamped to zero and the button is enabled. An
		/// owned event item also enables it.
		/// </summary>
		private void UpdateRecoverButton()
		{
			var elapsedTimeSpan = App.Now - _huntingVO.last_recovered_at;
			var timeSpan = TimeSpan.FromSeconds(App.core.gameInfoVO.need_hours_to_revive_hunting_unit) - TimeSpan.FromMinutes(Math.Floor(elapsedTimeSpan.TotalMinutes));

			_recoverableByTime = timeSpan.TotalMinutes <= 0;

			if (_recoverableByTime) {
				timeSpan = TimeSpan.Zero;
				SetRecoverButtonEnable(true);
			} else if (HasRecoverItem() && !_recoverableByTime) {
				SetRecoverButtonEnable(true);
			} else {
				SetRecoverButtonEnable(false);
			}

			// Hours include whole days, so 1 day, 2 h and 5 min shows as "26:05".
			_recoverButtonGO.FindDeep("Time").FindDeep("Text").GetComponent<Text>().text = string.Format("{0:D1}:{1:D2}", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes);
			RectTransform enableGaugeRectTransform = _recoverButtonGO.FindDeep("Bg").FindDeep("Enable").GetRectTransform();
			// The gauge height is BG_ENABLE_HEIGHT times this fraction and grows as the remaining
			// time shrinks.
			float fillAmount = 1 - (float)timeSpan.TotalSeconds / App.core.gameInfoVO.need_hours_to_revive_hunting_unit;
			enableGaugeRectTransform.sizeDelta = new Vector2(enableGaugeRectTransform.sizeDelta.x, BG_ENABLE_HEIGHT * fillAmount);
		}

		private void SetRecoverButtonEnable(bool enable)
		{
			GameObject icon = _recoverButtonGO.FindDeep("Icon");
			Button button = _recoverButtonGO.GetComponent<Button>();

			icon.FindDeep("Enable", true).SetActive(enable);
			button.enabled = enable;
		}

		/// <summary>
		/// Always false outside events. During events it checks have_num of ItemMasterDic entry
		/// 120.
		/// </summary>
		private bool HasRecoverItem()
		{
			if (!_isEvent) {
				return false;
			}
			return MasterVO.Instance.ItemMasterDic[120].have_num > 0;
		}

		/// <summary>
		/// Reloads the current hunting group and re-runs Initialize on this same instance, keeping
		/// the event flag.
		/// </summary>
		public void RefreshScreen()
		{
			App.proxy.huntingProxy.Load(_huntingVO.hunting_group_code, (huntingVO, nextStatus, lastHuntingVO) => {
				this.Initialize(huntingVO, nextStatus, _isEvent, lastHuntingVO);
			});
		}
		
	}
}
