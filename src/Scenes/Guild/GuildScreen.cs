/*
 * Shows one guild's detail screen and runs every guild action from it. Initialize fills the
 * header, status sentences, privacy toggle, message board, recruit board and member list from a
 * GuildVO. InitFunctions then shows or enables controls by membership and role. Tap handlers open
 * confirmation windows and call the guild proxy; on completion they update the held _guildVO and
 * redraw only the affected section, or, for joining, rerun Initialize with the returned VO.
 * Deactivating, quitting and opening a hunt screen close all screens, while the search and icon
 * screens open on top.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.UI;
using Scenes.Shared;

namespace Scenes.Guild
{
	public class GuildScreen : ScreenBase
	{
		[SerializeField] private InputField _messageInput;
        [SerializeField] private InputField _recruitMessageInput;

        [SerializeField] private GameObject _startInputButtonGO;
        [SerializeField] private GameObject _startInputWonedButtonGO;
        [SerializeField] private GameObject _selectStatusButtonGO;

        [SerializeField] private GameObject _chatProfileWindowPrefab;
        [SerializeField] private GameObject _searchPlayerScreenPrefab;
        [SerializeField] private GameObject _searchGuildScreenPrefab;
        [SerializeField] private GameObject _guildIconSelectScreenPrefab;

        #region 同盟情報
        [SerializeField] private Text _guildNameHeaderText;
		[SerializeField] private GuildIcon _guildIcon;

		[SerializeField] private Text _displayIdText;

		[SerializeField] private Button _privateButton;
		[SerializeField] private Button _publicButton;

        [SerializeField] private Text _messageUpdataAtText;
        [SerializeField] private Text _recruitMessageUpdataAtText;

        [SerializeField] private GameObject _createGuildID;
        [SerializeField] private GameObject _messageUpdateID;
        [SerializeField] private GameObject _recruitMessageUpdateID;
        #endregion

        #region メンバー一覧
        [SerializeField] private Text _memberCountText = default;
		[SerializeField] private GuildMemberScrollView _scrollView = default;
		#endregion

		#region ボタン
		[SerializeField] private Button _joinButton;
		[SerializeField] private Text _cannnotJoinText;
		[SerializeField] private GameObject _quitButtonGO;
		[SerializeField] private GameObject _deactivateButtonGO;
		[SerializeField] private GameObject _searchPlayerButtonGO;
		[SerializeField] private GuildTab _guildTab;
		[SerializeField] private GameObject _huntScreenPrefab;
        [SerializeField] private GameObject _messageGO;
        [SerializeField] private GameObject _wontedMessageGO;
        [SerializeField] private GameObject _guildStatusWindow;
        [SerializeField] private Text _recruitTargetText;
        [SerializeField] private Text _activeStatusText;
        [SerializeField] private Text _activeTimeText;
        [SerializeField] private GameObject _messageInputField;
        [SerializeField] private GameObject _recruitMessageInputField;
        #endregion
        #region フィールド
        private GuildVO _guildVO;
        #endregion

        #region プロパティ
        public GuildVO guildVO {
			get { return _guildVO; }
			set { _guildVO = value; }
		}

		/// <summary>
		/// Tells ScreenBase that a tap on the modal background does not close this screen.
		/// </summary>
		public override bool tapModalToClose {
			get { return false; }
		}
		#endregion
		
		#region UnityCallbacks
		private void Awake () {
			// Before the screen opens, an open chat window is closed and the overlay's content
			// list buttons are hidden.
			onBeforeOpen = () => {
				if (SceneLoader.Instance.mainOverlay.chatWindow.opened) {
					SceneLoader.Instance.mainOverlay.chatWindow.OnClickCloseButton ();
				}
				SceneLoader.Instance.mainOverlay.HideContentListButtons ();
			};
		}
		#endregion
		

		#region パブリック
		/// <summary>
		/// Can be called again on the same instance, as OnClickJoinButton does after joining; the
		/// object name switches between MyGuildScreen and OtherGuildScreen, which GuildScrollView
		/// relies on when it closes a same-named screen.
		/// </summary>
		public void Initialize (GuildVO guildVO) {
			// メンバー
			if (guildVO.is_my_guild) {
				gameObject.name = "MyGuildScreen";
			} else {
				gameObject.name = "OtherGuildScreen";
			}
			_guildVO = guildVO;

			_guildNameHeaderText.text = guildVO.name;

			_guildIcon.SetGuildIcon (guildVO.icon_name);

			_displayIdText.text = guildVO.display_id;

			UpdateStatus ();

			UpdatePolicyToggle ();
			// 伝言板
			UpdateMessage ();
			// Listeners are cleared before adding, so a repeated Initialize does not stack
			// handlers and send each update request more than once.
			_messageInput.onValueChanged.RemoveAllListeners ();
			_messageInput.onValueChanged.AddListener (_ => {
				this.DeleteSurrogateText ();
			});
			_messageInput.onEndEdit.RemoveAllListeners ();
			_messageInput.onEndEdit.AddListener (_ => {
				this.OnEndEditMessage ();
			});

            // 募集板
            UpdateRecruitMessage();
            _recruitMessageInput.onValueChanged.RemoveAllListeners();
            _recruitMessageInput.onValueChanged.AddListener(_ => {
                this.DeleteSurrogateTextRecruitMessage();
            });
            _recruitMessageInput.onEndEdit.RemoveAllListeners();
            _recruitMessageInput.onEndEdit.AddListener(_ => {
                this.OnEndEditRecruitMessage();
            });

            InitFunctions ();

			// スクロールビュー
			_scrollView.InitActions (
				OnClickGuildMemberListItem,
				OnClickAuthorizeButton,
				OnClickKickButton
			);

			UpdateMemberScroll ();
		}
		/// <summary>
		/// Sets visibility by role. Quit shows only for a member who is not the owner, and
		/// deactivate only for the owner. Player search, the two board input buttons, the status
		/// button and icon tapping are admin-only. For a guild that is not the player's, the join
		/// button is shown and the first matching rule picks its reason text.
		/// </summary>
		private void InitFunctions () {
			// 同盟を抜ける(鯖に所属はしているが、同盟は抜けている人は非所属の画面を参照) または 自分の同盟の場合表示ボタン
			_quitButtonGO.SetActive (_guildVO.is_my_guild && !_guildVO.am_i_owner);
			// 自分がowner場合表示ボタン
			_deactivateButtonGO.SetActive (_guildVO.am_i_owner);

			// 自分がadmin場合表示ボタン
			_searchPlayerButtonGO.SetActive (_guildVO.am_i_admin);
			_startInputButtonGO.SetActive(_guildVO.am_i_admin);
			_startInputWonedButtonGO.SetActive(_guildVO.am_i_admin);
            _selectStatusButtonGO.SetActive(_guildVO.am_i_admin);
            // 自分がadmin場合アイコンを押せる
            _guildIcon.GetComponent<Button>().enabled = _guildVO.am_i_admin;

			// Cleared first so a reason left by an earlier Initialize does not remain when joining
			// is allowed.
			_cannnotJoinText.text = string.Empty;
			if (_guildVO.is_my_guild) {
				_joinButton.gameObject.SetActive (false);
				_cannnotJoinText.gameObject.SetActive (false);

				// The first argument 1 is the guild screen's own tab (GuildTab.SCREEN_KIND.GUILD).
				_guildTab.Initialize (
					1,
					null,
					() => {
						OpenHuntScreen();
					},
					(groupCode) => {
						OpenEventHuntScreen(groupCode);
					}
                    
                );
			} else {
				_joinButton.gameObject.SetActive (true);
				// Checked in this order: a private guild with no invitation addressed to this
				// player, then a player whose guild_id is not 0, then a full guild; only the first
				// match sets its message. Example: a public guild with 30 of 30 members, for a
				// player with guild_id 0, disables the button with the full-guild message.
				if (_guildVO.policy == (int)GuildVO.POLICY.PRIVATE
					&& !_guildVO.guild_invitation_vos.Exists (a => a.recipient_id == App.core.playerVO.id)) {
					_joinButton.interactable = false;
					_cannnotJoinText.text = "※非公開設定がされています";
				} else if (App.core.playerVO.guild_id != 0) {
					_joinButton.interactable = false;
					_cannnotJoinText.text = "※すでに他の同盟に所属しています";
				} else if (_guildVO.member_count == _guildVO.max_member_count) {
					_joinButton.interactable = false;
					_cannnotJoinText.text = "※同盟の最大人数に達しています";
				} else {
					_joinButton.interactable = true;
				}
				_guildTab.SetInActive ();
			}

			// Non-admins see the policy buttons without their toggle image and cannot press them,
			// so the policy is read-only for them.
			bool am_i_admin = _guildVO.am_i_admin;
			_privateButton.FindDeep ("ToggleImage").SetActive (am_i_admin);
			_privateButton.enabled = am_i_admin;
			_publicButton.FindDeep ("ToggleImage").SetActive (am_i_admin);
			_publicButton.enabled = am_i_admin;
		}

		private void UpdateMemberScroll () {
			// Example: 12 members out of 30 shows メンバー数：12／30.
			_memberCountText.text = "メンバー数：" + guildVO.member_count + "／" + guildVO.max_member_count;
			_scrollView.UpdateScroll (guildVO.guild_member_vos);
		}

		private void UpdateStatus () {
			_recruitTargetText.text = this._guildVO.recruit_target_sentence;
			_activeStatusText.text = this._guildVO.active_status_sentence;
			_activeTimeText.text = this._guildVO.active_time_sentence;
        }
        #endregion
        
        #region 伝言板
        private void UpdateMessage () {
			_messageInput.text = guildVO.message;
			// DateTime.MinValue means no update time is recorded, so a dash placeholder is shown;
			// otherwise only month and day appear, e.g. March 5 becomes 3月5日.
			if (guildVO.message_updated_at != DateTime.MinValue) {
				_messageUpdataAtText.text = guildVO.message_updated_at.Month + "月" + guildVO.message_updated_at.Day + "日";
			} else {
				_messageUpdataAtText.text = "--月--日";
			}
		}
		/// 絵文字等の対応していない文字を削除
		private void DeleteSurrogateText () {
			// Drops every UTF-16 surrogate unit, so each character outside the Basic Multilingual
			// Plane, such as most emoji, is removed whole: a😀b becomes ab. Runs on every value
			// change of the message input.
			string deletedText = string.Empty;
			foreach (var c in _messageInput.text.ToCharArray ()) {
				if (char.IsSurrogate (c)) {
					continue;
				}
				deletedText += c;
			}
			_messageInput.text = deletedText;
		}
		private void OnEndEditMessage () {
			// Sends the text under the player's own guild_id whenever editing ends, even if it is
			// unchanged. The local GuildVO takes the new text and the current App.Now as its
			// update-time string only in the completion, after which UpdateMessage redraws the
			// date.
			App.proxy.guildProxy.UpdateMessage (
				App.core.playerVO.guild_id,
				_messageInput.text,
				() => {
					_guildVO.message = _messageInput.text;
					_guildVO.message_updated_at_str = App.Now.ToString();
					UpdateMessage();
					var confirmWindow = ConfirmWindow.Build ("確認", "伝言板を更新しました。");
					WindowManager.OpenWithModal (confirmWindow);
				});
		}
		#endregion

		#region 募集板
		private void UpdateRecruitMessage () {
			// Mirrors UpdateMessage for the recruit board, with the same MinValue placeholder
			// rule.
			_recruitMessageInput.text = guildVO.recruit_message;
			if (guildVO.recruit_message_updated_at != DateTime.MinValue) {
				_recruitMessageUpdataAtText.text = guildVO.recruit_message_updated_at.Month + "月" + guildVO.recruit_message_updated_at.Day + "日";
			} else {
				_recruitMessageUpdataAtText.text = "--月--日";
			}
		}
		/// 絵文字等の対応していない文字を削除
		private void DeleteSurrogateTextRecruitMessage () {
			// Same surrogate filtering as DeleteSurrogateText, applied to the recruit board input.
			string deletedText = string.Empty;
			foreach (var c in _recruitMessageInput.text.ToCharArray ()) {
				if (char.IsSurrogate (c)) {
					continue;
				}
				deletedText += c;
			}
			_recruitMessageInput.text = deletedText;
		}
		private void OnEndEditRecruitMessage () {
			// Same flow as OnEndEditMessage, but it updates recruit_message and its update time.
			App.proxy.guildProxy.UpdateRecruitMessage (
				App.core.playerVO.guild_id,
				_recruitMessageInput.text,
				() => {
					_guildVO.recruit_message = _recruitMessageInput.text;
					_guildVO.recruit_message_updated_at_str = App.Now.ToString();
					UpdateRecruitMessage();
					var confirmWindow = ConfirmWindow.Build ("確認", "募集板を更新しました。");
					WindowManager.OpenWithModal (confirmWindow);
				});
		}
        #endregion

		#region TapActions
		public void OnClickCopyButton () {
			// Copies the displayed text, which Initialize set from display_id.
			UniClipboard.SetText (_displayIdText.text);
			var confirmWindow = ConfirmWindow.Build ("確認", "IDをコピーしました");
			WindowManager.OpenWithModal (confirmWindow);
		}

		public void OnClickGuildIcon () {
			// Opens the icon picker seeded with the current icon name; the icon is tappable only
			// for admins, because InitFunctions enables its Button only for them.
			var iconSelectScreen = GameObject.Instantiate (_guildIconSelectScreenPrefab).GetComponent<GuildIconSelectScreen> ();
			iconSelectScreen.Initialize (_guildVO.icon_name);
			ScreenManager.Open (iconSelectScreen);
		}

		/// 同盟解散
		public void OnClickDeactivateButton () {
			// Two-step confirmation: the final window is built first so the first window's yes
			// action can open it. Only the final yes calls Deactivate, and its completion shows
			// the result and closes all screens.
			var deactivateConfirmWindow = YesNoWindow.Build (
				"確認",
				"一度解散した同盟は、元に戻すことはできません\n本当によろしいですか？",
				() => {
					App.proxy.guildProxy.Deactivate (_guildVO.id, () => {
						var confirmWindow = ConfirmWindow.Build ("確認", _guildVO.name + "を解散しました");
						WindowManager.OpenWithModal (confirmWindow);
						ScreenManager.CloseAllScreen ();
					});
				}
			);
			var confirmWindow = YesNoWindow.Build (
				"確認",
				_guildVO.name + "を解散します\nよろしいですか？",
				() => {
					WindowManager.OpenWithModal (deactivateConfirmWindow);
				}
			);
			WindowManager.OpenWithModal (confirmWindow);
		}

		/// 同盟抜ける
		public void OnClickQuitButton () {
			// Same two-step confirmation as deactivation, ending in Quit and closing all screens.
			var quitedConfirmWindow = YesNoWindow.Build (
				"確認",
				"本当によろしいですか？",
				() => {
					App.proxy.guildProxy.Quit (_guildVO.id, () => {
						var confirmWindow = ConfirmWindow.Build ("確認", _guildVO.name + "を抜けました");
						WindowManager.OpenWithModal (confirmWindow);
						ScreenManager.CloseAllScreen ();
					});
				}
			);
			var confirmWindow = YesNoWindow.Build (
				"確認",
				_guildVO.name + "を抜けます。\nよろしいですか？",
				() => {
					WindowManager.OpenWithModal (quitedConfirmWindow);
				}
			);
			WindowManager.OpenWithModal (confirmWindow);
		}

		/// メンバー一覧の項目がタップされたらプロフ表示
		private void OnClickGuildMemberListItem (PlayerVOBase playerVO) {
			var chatProfileWindow = GameObject.Instantiate (_chatProfileWindowPrefab).GetComponent<ChatProfileWindow> ();
			// The profile window's callback receives a player, closes every screen and opens a
			// personal chat with that player.
			chatProfileWindow.Initialize (playerVO, (p) => {
				// チャットスクリーンを開く
				ScreenManager.CloseAllScreen ();
				SceneLoader.Instance.chatWindow.OpenForPersonalChat (p);
			});
			WindowManager.OpenWithModal (chatProfileWindow);
		}

		/// 任命ボタン押したら
		private void OnClickAuthorizeButton (PlayerVOBase playerVO) {
			var authorizeConfirmWindow = YesNoWindow.Build (
				"確認",
				playerVO.name + "を幹部に任命します\nよろしいですか？",
				() => {
					// The proxy returns a GuildVO that replaces the held one; only the member
					// count and list are redrawn, not the header or the boards.
					App.proxy.guildProxy.Authorize (_guildVO, playerVO.id, (guildVO) => {
						_guildVO = guildVO;
						UpdateMemberScroll ();
						var confirmWindow = ConfirmWindow.Build ("確認", playerVO.name + "を幹部に任命しました");
						WindowManager.OpenWithModal (confirmWindow);
					});
				}
			);
			WindowManager.OpenWithModal (authorizeConfirmWindow);
		}

		/// 同盟員を退会させるボタン押したら
		private void OnClickKickButton (PlayerVOBase playerVO) {
			var kickConfirmWindow = YesNoWindow.Build (
				"確認",
				playerVO.name + "を同盟から退会させます\nよろしいですか？",
				() => {
					// Same replace-and-redraw as authorizing, after the member is removed.
					App.proxy.guildProxy.Kick (_guildVO, playerVO.id, (guildVO) => {
						_guildVO = guildVO;
						UpdateMemberScroll ();
						var confirmWindow = ConfirmWindow.Build ("確認", playerVO.name + "を同盟から退会させました");
						WindowManager.OpenWithModal (confirmWindow);
					});
				}
			);
			WindowManager.OpenWithModal (kickConfirmWindow);
		}

		public void OnClickSearchPlayerButton () {
			var searchPlayerScreen = GameObject.Instantiate (_searchPlayerScreenPrefab).GetComponent<SearchPlayerScreen> ();
			searchPlayerScreen.Init (_guildVO);
			ScreenManager.Open (searchPlayerScreen);
		}

		public void OnClickOtherGuildButton () {
			// A random set of guilds is fetched first; the search screen is created only in the
			// completion, with that list.
			App.proxy.guildProxy.PickRandom ((randomGuildVOs) => {
				var searchGuildScreen = GameObject.Instantiate (_searchGuildScreenPrefab).GetComponent<SearchGuildScreen> ();
				searchGuildScreen.Init (randomGuildVOs);
				ScreenManager.Open (searchGuildScreen);
			});
		}

		public void OnClickPrivateButton () {
			// The private button is visible only while the guild is private (see
			// UpdatePolicyToggle), so tapping it switches the policy to public. The local policy
			// and the toggles change only after the proxy completes.
			App.proxy.guildProxy.UpdatePolicy (
				App.core.playerVO.guild_id,
				GuildVO.POLICY.PUBLIC,
				() => {
					_guildVO.policy = (int)GuildVO.POLICY.PUBLIC;
					UpdatePolicyToggle ();
				});
		}

		public void OnClickPublicButton () {
			// Counterpart of OnClickPrivateButton: shown while the guild is public, it switches
			// the policy to private.
			App.proxy.guildProxy.UpdatePolicy (
				App.core.playerVO.guild_id,
				GuildVO.POLICY.PRIVATE,
				() => {
					_guildVO.policy = (int)GuildVO.POLICY.PRIVATE;
					UpdatePolicyToggle ();
				});
		}

		public void OnClickJoinButton () {

			var joinConfirmWindow = YesNoWindow.Build (
				"確認",
				this.guildVO.name+"に参加します\nよろしいですか？",
				() => {
					// The completion reruns Initialize with the returned GuildVO, so roles,
					// buttons and the screen name reflect the new membership, then clears the
					// stacks of earlier screens.
					App.proxy.guildProxy.Join (_guildVO, (guildVO) => {
						var confirmWindow = ConfirmWindow.Build ("確認", guildVO.name+"に参加しました");
						WindowManager.OpenWithModal (confirmWindow);
						Initialize (guildVO);
						ScreenManager.ClearAllPreScreenStacks();
					});
				});

			WindowManager.OpenWithModal (joinConfirmWindow);
		}

		public void UpdatePolicyToggle () {
			// When is_private and is_public are opposites exactly one button shows, and it acts as
			// the switch to the other policy.
			_privateButton.gameObject.SetActive (_guildVO.is_private);
			_publicButton.gameObject.SetActive (_guildVO.is_public);
		}

		#endregion

		public void OnClickHelpButton()
		{
			// Opens a help page under the configured site host in the in-app web view.
			App.webView.Show(ServerConfig.Instance.siteHost + "/help/show_010", "ヘルプ");
		}

        public void OnClickNextToWontedButton()
        {
            // Switches between the message board panel and the recruit board panel, which are
            // shown one at a time.
            _messageGO.SetActive(false);
            _wontedMessageGO.SetActive(true);
        }
        public void OnClickNextToMessageButton()
        {
            _messageGO.SetActive(true);
            _wontedMessageGO.SetActive(false);
        }

        public void OnClickStatusWindow()
        {
            // The window is opened before Initialize fills its lists. Its callback redraws the
            // three status sentences after the window has written the new indexes into this same
            // GuildVO.
            var statusWindow = GameObject.Instantiate(_guildStatusWindow).GetComponent<GuildStatusWindow>();
            WindowManager.OpenWithModal(statusWindow);
            statusWindow.Initialize(_guildVO, () => {
                UpdateStatus();
            });
        }

		public void OpenHuntScreen()
		{
			// Group code 1 loads the regular guild battle. A null huntingVO means none is running,
			// and a message is shown instead. The third Initialize argument is false here and true
			// in OpenEventHuntScreen.
			App.proxy.huntingProxy.Load(1, (huntingVO, nextStatus, lastHuntingVO) => {
				if (huntingVO == null) {
					var confirmWindow = ConfirmWindow.Build ("確認", "現在開催されている同盟戦はありません");
					WindowManager.OpenWithModal(confirmWindow);
					return;
				}
				var huntScreen = GameObject.Instantiate(_huntScreenPrefab).GetComponent<GuildHuntScreen>();
				huntScreen.Initialize(huntingVO, nextStatus, false, lastHuntingVO);

				// All screens close first, and the hunt screen is then opened with
				// isSaveAsPrevScreen set to false.
				ScreenManager.CloseAllScreen();
				ScreenManager.Open(huntScreen, isSaveAsPrevScreen: false);
			});
		}

		/// 同盟対抗戦のScreenを開く
		public void OpenEventHuntScreen (int groupCode) {
			// Same as OpenHuntScreen but for the given group code, which comes from the guild
			// tab's event callback; it passes true to the hunt screen.
			App.proxy.huntingProxy.Load (groupCode, (huntingVO, nextStatus, lastHuntingVO) => {
				if (huntingVO == null) {
					var confirmWindow = ConfirmWindow.Build ("確認", "現在開催されている同盟戦はありません");
					WindowManager.OpenWithModal (confirmWindow);
					return;
				}
				var huntScreen = GameObject.Instantiate (_huntScreenPrefab).GetComponent<GuildHuntScreen> ();
				huntScreen.Initialize (huntingVO, nextStatus, true, lastHuntingVO);

				ScreenManager.CloseAllScreen ();
				ScreenManager.Open (huntScreen, isSaveAsPrevScreen: false);
			});
		}

        public void OnClickInputField()
        {

        }
    }
}
