/*
 * Modal screen for entering a 4–8 character room key, used either to create a private room or to
 * join one. Which Initialize is called sets the mode: the owner version stores the raid settings
 * and a create callback, and the member version stores a join callback. Both versions prefill the
 * field with the last saved key. On submit the length is checked first. The owner then calls the
 * create callback directly, while a member asks the server through SearchSecretRoom. The key is
 * saved only after the create callback runs or a search succeeds, and a failed search shows the
 * server's message.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Matching
{
	public class SecretRoomKeyScreen : ScreenBase
	{
		[SerializeField]
		private Text _errorMessageText;

		[SerializeField]
		private Text _placeHolderText;

		[SerializeField]
		private Text _buttonText;

		[SerializeField]
		private InputField _inputField;

		private RaidMasterVO _raidMasterVO;
		private int _difficulty;
		private bool _displayAvatarBonus;
		private bool _isOwner;
		private Action<RaidMasterVO, int, bool, string> _onClickCreateRoomButtonCallback;
		private Action<MatchingVO> _onClickJoinRoomButtonCallback;

		/// <summary>
		/// Tapping the modal background does not close this screen.
		/// </summary>
		public override bool tapModalToClose
		{
			get
			{
				return false;
			}
		}

		public void InitializeAsOwner(RaidMasterVO raidMasterVO, int difficulty, bool displayAvatarBonus, Action<RaidMasterVO, int, bool, string> onClickCreateRoomButtonCallback)
		{
			_raidMasterVO = raidMasterVO;
			_difficulty = difficulty;
			_displayAvatarBonus = displayAvatarBonus;
			_onClickCreateRoomButtonCallback = onClickCreateRoomButtonCallback;
			_isOwner = true;

			_errorMessageText.gameObject.SetActive(false);

			// Clearing the field first means that an empty saved key leaves the field empty
			// instead of keeping older text.
			_inputField.text = string.Empty;
			_buttonText.text   = "部屋を作成";
			_placeHolderText.text = "あいことばを設定";

			var secretKey = SavableSingleton<SecretRoomKey>.Instance.secretKey;
			if (!string.IsNullOrEmpty(secretKey))
			{
				_inputField.text = secretKey;
			}
		}

		public void InitializeAsMember(Action<MatchingVO> onClickJoinRoomButtonCallback)
		{
			_onClickJoinRoomButtonCallback = onClickJoinRoomButtonCallback;
			_isOwner = false;

			_errorMessageText.gameObject.SetActive(false);

			_inputField.text = string.Empty;
			_buttonText.text   = "部屋に入る";
			_placeHolderText.text = "あいことばを入力";

			var secretKey = SavableSingleton<SecretRoomKey>.Instance.secretKey;
			if (!string.IsNullOrEmpty(secretKey))
			{
				_inputField.text = secretKey;
			}
		}

		public void OnClickSubmitButton()
		{
			string secretKeyText = _inputField.text;

			// A failing length check shows its error and stops before any callback or request.
			if (!CheckSecretKeyLength(secretKeyText))
			{
				return;
			}

			if (_isOwner)
			{
				// The owner path does not wait for a server reply; the key is saved right after
				// the callback returns.
				_onClickCreateRoomButtonCallback(_raidMasterVO, _difficulty, _displayAvatarBonus, secretKeyText);
				if (_errorMessageText.gameObject.activeSelf)
				{
					_errorMessageText.gameObject.SetActive(false);
				}
				SavableSingleton<SecretRoomKey>.Instance.secretKey = secretKeyText;
				SavableSingleton<SecretRoomKey>.Instance.Save();
			}
			else
			{
				App.proxy.matchingProxy.SearchSecretRoom(secretKeyText, (matchingVO) => {
					_onClickJoinRoomButtonCallback(matchingVO);
					if (_errorMessageText.gameObject.activeSelf)
					{
						_errorMessageText.gameObject.SetActive(false);
					}
					SavableSingleton<SecretRoomKey>.Instance.secretKey = secretKeyText;
					SavableSingleton<SecretRoomKey>.Instance.Save();
				}, (www) => {
					// The body is parsed and response.head.message is shown only when www reports
					// no transport error; transport errors leave the error text as it was.
					if (string.IsNullOrEmpty(www.error))
					{
						//レスポンス
						var data = LitJson.JsonMapper.ToObject(www.text);
						_errorMessageText.text = (string)data["response"]["head"]["message"];
						if (!_errorMessageText.gameObject.activeSelf)
						{
							_errorMessageText.gameObject.SetActive(true);
						}
					}
				});
			}
		}

		private bool CheckSecretKeyLength(string secretKey)
		{
			// Counts string characters: "abc" and a 9-character key are rejected, while "abcd" and
			// "12345678" pass.
			if (secretKey.Length < 4 || 8 < secretKey.Length)
			{
				_errorMessageText.text = "あいことばは4〜8文字で指定してください";
				if (!_errorMessageText.gameObject.activeSelf)
				{
					_errorMessageText.gameObject.SetActive(true);
				}
				return false;
			}
			return true;
		}

		public void OnClickInputField()
		{

		}
	}
}
