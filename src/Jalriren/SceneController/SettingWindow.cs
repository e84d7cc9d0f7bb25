/*
 * Settings window backed by the saved Settings singleton. Initialize copies the volumes and mute
 * flags into the sliders and toggles, subscribes the toggles, and draws the new-message switches
 * and the garden party count. Each later handler writes one field and calls Save at once. All
 * handlers read _settings, so Initialize must run before any of them. On close, the garden party
 * count is compared with its value at open, and the reload callback runs only when the count
 * changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;

namespace Jalriren.SceneController {

	public class SettingWindow : WindowBase {

		/// <summary>
		/// Set in Initialize and used by every handler below.
		/// </summary>
		Settings _settings;

		[SerializeField]
		Slider _bgmVolumeSlider;

		[SerializeField]
		Slider _voiceVolumeSlider;

		[SerializeField]
		Slider _seVolumeSlider;

		[SerializeField]
		Toggle _bgmMuteToggle;

		[SerializeField]
		Toggle _voiceMuteToggle;

		[SerializeField]
		Toggle _seMuteToggle;

		[SerializeField]
        Button _rightButton;

        [SerializeField]
        Button _leftButton;

		[SerializeField]
		Text _gardenPartyNumText;

		[SerializeField]
		Sprite _toggleOnSprite;

		[SerializeField]
		Sprite _toggleOffSprite;

		[SerializeField]
		Image _worldNewMessageIsDispButtonImage;

		[SerializeField]
		Text _worldNewMessageIsDispButtonText;

		[SerializeField]
		Image _worldOnCherryImage;

		[SerializeField]
		Image _worldOffCherryImage;

		[SerializeField]
		Image _questionNewMessageIsDispButtonImage;

		[SerializeField]
		Text _questionNewMessageIsDispButtonText;

		[SerializeField]
		Image _questionOnCherryImage;

		[SerializeField]
		Image _questionOffCherryImage;

		[SerializeField]
		Image _guildNewMessageIsDispButtonImage;

		[SerializeField]
		Text _guildNewMessageIsDispButtonText;

		[SerializeField]
		Image _guildOnCherryImage;

		[SerializeField]
		Image _guildOffCherryImage;

		[SerializeField]
		Image _personalNewMessageIsDispButtonImage;

		[SerializeField]
		Text _personalNewMessageIsDispButtonText;

		[SerializeField]
		Image _personaOnCherryImage;

		[SerializeField]
		Image _personalOffCherryImage;

		/// <summary>
		/// The count at open, compared on close to decide whether the garden needs reloading.
		/// </summary>
		int _initGardenPartyNum;

		Action _reloadGardenCallBack;

		public void Initialize(Action reloadGardenCallBack) {

			_reloadGardenCallBack = reloadGardenCallBack;

			_settings = SavableSingleton<Settings>.Instance;

			_voiceVolumeSlider.value = _settings.volumes.voice;
			_bgmVolumeSlider.value = _settings.volumes.bgm;
			_seVolumeSlider.value = _settings.volumes.se;

			// A toggle that is on means sound on, so each toggle holds the inverse of its mute
			// flag.
			_voiceMuteToggle.isOn = !_settings.volumes.isMuteVoice;
			_bgmMuteToggle.isOn = !_settings.volumes.isMuteBGM;
			_seMuteToggle.isOn = !_settings.volumes.isMuteSE;

			// ミュート設定
			_voiceMuteToggle.OnValueChangedAsObservable().Subscribe((flag) => {
				// Inverted back here, so switching a toggle off stores muted and saves.
				_settings.volumes.isMuteVoice = !flag;
				_settings.Save();
			});
			_bgmMuteToggle.OnValueChangedAsObservable().Subscribe((flag) => {
				_settings.volumes.isMuteBGM = !flag;
				_settings.Save();
			});
			_seMuteToggle.OnValueChangedAsObservable().Subscribe((flag) => {
				_settings.volumes.isMuteSE = !flag;
				_settings.Save();
			});

			// 新着表示設定
			SetNewMessageButtons();

			// Captured after the settings are loaded so OnClickCloseButton can detect a change.
			_initGardenPartyNum = _settings.garden_party_num;
			UpdateGardenPartyNumInfo();
		}

		//voice
		public void OnChangedVoiceVolume() {
			// Copies the slider value into the settings and saves immediately. The BGM and SE
			// handlers work the same way.
			_settings.volumes.voice = _voiceVolumeSlider.value;
			_settings.Save();
		}

		public void OnChangedBGMVolume() {
			_settings.volumes.bgm = _bgmVolumeSlider.value;
			_settings.Save();
		}

		//se
		public void OnChangedSEVolume() {
			_settings.volumes.se = _seVolumeSlider.value;
			_settings.Save();
		}

		public void OnClickRightButton() {
			// The count stays between 1 and 10. At a limit the click does nothing and nothing is
			// saved.
			if (_settings.garden_party_num >= 10) return;
			_settings.garden_party_num++;
			_settings.Save();
			UpdateGardenPartyNumInfo();
		}

		public void OnClickLeftButton() {
			if (_settings.garden_party_num <= 1) return;
			_settings.garden_party_num--;
			_settings.Save();
			UpdateGardenPartyNumInfo();
		}

		/// <summary>
		/// Also disables the arrow at either end. For example, at 10 only the left button stays
		/// interactable, and at 1 only the right one.
		/// </summary>
		public void UpdateGardenPartyNumInfo() {
			var gardenPartyNum = _settings.garden_party_num;
			_gardenPartyNumText.text = gardenPartyNum.ToString();
			// ボタンのinteractableを変更する処理
			_leftButton.interactable = gardenPartyNum > 1; //1の時は左に進めない
			_rightButton.interactable = gardenPartyNum < 10; //10の時は右に進めない
		}

		public void OnClickSoundTestButton() {
            SceneLoader.Instance.LoadSceneAsync("SoundTest", false);
		}

		/// <summary>
		/// For each of the four message types, the flag chooses the on or off sprite and label. It
		/// also makes one of the two cherry images white and the other clear.
		/// </summary>
		void SetNewMessageButtons() {
			// 世界チャット
			_worldNewMessageIsDispButtonImage.sprite = !_settings.worldNewMessageIsDisp ? _toggleOffSprite : _toggleOnSprite;
			_worldNewMessageIsDispButtonText.text = !_settings.worldNewMessageIsDisp ? "表示しない" : "表示する";
			_worldOnCherryImage.color = !_settings.worldNewMessageIsDisp ? Color.clear : Color.white;
			_worldOffCherryImage.color = _settings.worldNewMessageIsDisp ? Color.clear : Color.white;

			// クエストチャット
			_questionNewMessageIsDispButtonImage.sprite = !_settings.questionNewMessageIsDisp ? _toggleOffSprite : _toggleOnSprite;
			_questionNewMessageIsDispButtonText.text = !_settings.questionNewMessageIsDisp ? "表示しない" : "表示する";
			_questionOnCherryImage.color = !_settings.questionNewMessageIsDisp ? Color.clear : Color.white;
			_questionOffCherryImage.color = _settings.questionNewMessageIsDisp ? Color.clear : Color.white;

			// 組チャット
			_guildNewMessageIsDispButtonImage.sprite = !_settings.guildNewMessageIsDisp ? _toggleOffSprite : _toggleOnSprite;
			_guildNewMessageIsDispButtonText.text = !_settings.guildNewMessageIsDisp ? "表示しない" : "表示する";
			_guildOnCherryImage.color = !_settings.guildNewMessageIsDisp ? Color.clear : Color.white;
			_guildOffCherryImage.color = _settings.guildNewMessageIsDisp ? Color.clear : Color.white;

			// 個人売買掲示板
			_personalNewMessageIsDispButtonImage.sprite = !_settings.personalNewMessageIsDisp ? _toggleOffSprite : _toggleOnSprite;
			_personalNewMessageIsDispButtonText.text = !_settings.personalNewMessageIsDisp ? "表示しない" : "表示する";
			_personaOnCherryImage.color = !_settings.personalNewMessageIsDisp ? Color.clear : Color.white;
			_personalOffCherryImage.color = _settings.personalNewMessageIsDisp ? Color.clear : Color.white;
		}

		/// <summary>
		/// Each of these four handlers flips one flag, saves, and redraws all four switches.
		/// </summary>
		public void OnClickWorldNewMessageIsDispButton() {
			_settings.worldNewMessageIsDisp = !_settings.worldNewMessageIsDisp;
			_settings.Save();
			SetNewMessageButtons();
		}

		public void OnClickQuestionNewMessageIsDispButton() {
			_settings.questionNewMessageIsDisp = !_settings.questionNewMessageIsDisp;
			_settings.Save();
			SetNewMessageButtons();
		}

		public void OnClickGuildNewMessageIsDispButton() {
			_settings.guildNewMessageIsDisp = !_settings.guildNewMessageIsDisp;
			_settings.Save();
			SetNewMessageButtons();
		}

		public void OnClickPersonalNewMessageIsDispButton() {
			_settings.personalNewMessageIsDisp = !_settings.personalNewMessageIsDisp;
			_settings.Save();
			SetNewMessageButtons();
		}

		/// <summary>
		/// Starts the close animation, then reloads the garden only if a callback was given and the
		/// count differs from the value at open. For example, changing 3 to 4 and back to 3
		/// triggers no reload.
		/// </summary>
		public void OnClickCloseButton() {
			AnimationClose();
			if (_reloadGardenCallBack != null && _initGardenPartyNum != _settings.garden_party_num) {
				_reloadGardenCallBack();
			}
		}

		/// <summary>
		/// Clicking the modal background acts like the close button, including the reload check.
		/// </summary>
		public override Action onClickModal {
			get {
				return () => {
					OnClickCloseButton();
				};
			}
		}

		/// <summary>
		/// Destroys the window's GameObject after the base cleanup.
		/// </summary>
		protected override void Dispose ()
		{
			base.Dispose ();
			Destroy(this.gameObject);
		}
	}
}
