/*
 * Shows a chat player's profile in a modal window and routes its buttons: the guild button opens
 * that player's guild screen, the garden button asks to visit their home, and the message button
 * hands the player to a caller-supplied callback. Initialize must run before any button is used,
 * since every handler reads the stored player. The guild, message and close buttons, and the
 * confirmed home visit, close the window with its closing animation, and Dispose then destroys its
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

using Scenes.Shared;
using Scenes.Guild;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.SceneController
{
	public class ChatProfileWindow : WindowBase
	{
		[SerializeField] ProfileFaceIcon _profileFaceIcon;
		[SerializeField] Text _playerNameText;
		[SerializeField] Text _playerRankText;
		[SerializeField] Text _guildNameText;
		[SerializeField] Button _guildButton;
		[SerializeField] Button _gardenButton;
		[SerializeField] Button _messageButton;
		[SerializeField] GameObject _guildScreenPrefab;
		[SerializeField] GameObject _senOnlineID;

		PlayerVOBase _playerVOBase;
		System.Action<PlayerVOBase> _onClickMessage;

		/// <summary>
		/// Tapping the modal background closes the window the same way the close button does.
		/// </summary>
		public override System.Action onClickModal {
			get {
				return () => {
					OnClickCloseButton();
				};
			}
		}

		public void Initialize(PlayerVOBase playerVOBase, System.Action<PlayerVOBase> onClickMessage, bool ableToGuildButton = true
		)
		{
			this._playerVOBase = playerVOBase;
			_profileFaceIcon.SetUnitFaceIcon(_playerVOBase.favorite_appearance_code);
			_playerNameText.text = _playerVOBase.name;
			_playerRankText.text = _playerVOBase.rank.ToString();
			_guildNameText.text = _playerVOBase.guild_name;
			// Buttons are only ever disabled here, so their enabled state comes from the prefab.
			if (_playerVOBase.guild_id == 0 || ableToGuildButton == false) {
				_guildButton.interactable = false;
			}
			if (_playerVOBase.name == "運営" || _playerVOBase.id == 1) {
				_messageButton.interactable = false;
			}
			_onClickMessage = onClickMessage;
		}

		public void OnClickGuildButton()
		{
			App.proxy.guildProxy.Load(_playerVOBase.guild_id, (guildVO) => {
				// A disbanded guild leaves this window open and shows a notice instead.
				if (guildVO.active) {
					AnimationClose();
					GuildScreen newGuildScreen = Instantiate (_guildScreenPrefab).GetComponent<GuildScreen> ();
					newGuildScreen.Initialize (guildVO);
					// Closes any open screen with the new screen's name before opening it, so two
					// screens of that name are not left open.
					ScreenManager.CloseScreenByName (newGuildScreen.name);
					ScreenManager.Open (newGuildScreen, addBackScreenManager: true);
				} 
				else {
					ConfirmWindow confirmWindow = ConfirmWindow.Build(
						"確認",
						"すでに解散済みの同盟です",
						null,
						"閉じる"
					);
					WindowManager.OpenWithModal(confirmWindow, true);
				}
			});
		}

		public void OnClickGardenButton()
		{
			YesNoWindow yesNoWindow = YesNoWindow.Build(
				"確認",
				_playerVOBase.name + "の自宅を訪問しますか？",
				() => {
					AnimationClose();
					DummySceneController.Load(() => {
						SceneLoader.Instance.mainOverlayGO.SetActive(false);
					}, () => {
						GardenSceneController.LoadOtherGarden(_playerVOBase.id);
					});
				},
				null,
				"はい",
				"いいえ"
			);

			WindowManager.OpenWithModal(yesNoWindow, true);
		}

		public void OnClickMessageButton()
		{
			AnimationClose();
			_onClickMessage(_playerVOBase);
		}

		public void OnClickCloseButton()
		{
			AnimationClose();
		}

		protected override void Dispose ()
		{
			base.Dispose ();
			Destroy(this.gameObject);
		}
	}
}
