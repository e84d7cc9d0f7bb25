/*
 * Guild creation screen where the player picks an icon in a separately opened selection screen,
 * toggles between private and public, and enters a name. Initialize stores the chosen icon master,
 * whose icon path is later sent with the create request, and shows the current toggle state.
 * OnClickCreateGuildButton checks the icon and the name, then calls guildProxy.CreateGuild. On
 * success all screens close, and once the confirmation is dismissed a GuildScreen opens for the
 * new guild.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;

using Scenes.Shared;

namespace Scenes.Guild {
    /// <summary>
    /// 同盟作成画面.
    /// </summary>
    public class CreateGuildScreen : ScreenBase {
        [SerializeField] GuildIcon _guildIcon;
        [SerializeField] GameObject _privateGO;
        [SerializeField] GameObject _publicGO;

        [SerializeField] GameObject _guildIconSelectScreen;
        [SerializeField] GameObject _guildScreen;

        [SerializeField] Text _inputField;
        [SerializeField] GuildTab _guildTab;

        KeyRingMasterVO _guildIconKeyRingMaster;

        /// <summary>
        /// Starts false, so a fresh screen shows the public state until the toggle is clicked.
        /// </summary>
        bool _isPrivate;

        /// <summary>
        /// 初期化.
        /// </summary>
        public void Initialize(KeyRingMasterVO guildIconKeyRingMaster = null) {
            _guildIconKeyRingMaster = guildIconKeyRingMaster;
            _guildIcon.Initialize(guildIconKeyRingMaster);

            UpdatePrivateToggle();
            _guildTab.SetInActive();
        }

        /// <summary>
        /// ギルドアイコンクリック
        /// </summary>
        public void OnClikGuildIcon()
        {
            var screen = Instantiate(_guildIconSelectScreen).GetComponent<GuildIconSelectScreen>();
            // With no icon chosen yet, the selection screen gets an empty path.
            var assetBundlePath = _guildIconKeyRingMaster == null ? string.Empty : _guildIconKeyRingMaster.asset_bundle_keyring_icon_path;
            screen.Initialize(assetBundlePath);
            ScreenManager.Open(screen, true, true, true, true);
        }

        public void OnClickPrivateToggle()
        {
            _isPrivate = !_isPrivate;
            UpdatePrivateToggle();
        }

        public void UpdatePrivateToggle()
        {
            _privateGO.SetActive(_isPrivate);
            _publicGO.SetActive(!_isPrivate);
        }

        public void OnClickCreateGuildButton()
        {
            // Each failed check shows a modal message and returns before any request is made.
            if (_guildIconKeyRingMaster == null) {
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認","同盟アイコンを選択してください", null, "閉じる"), true);
                return;
            }
            if (_inputField.text.Length == 0) {
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認","同盟名を入力してください", null, "閉じる"), true);
                return;
            }

            // The policy is read from which object is visible: 0 when the public object is shown,
            // 1 when the private one is.
            var policy = (GuildVO.POLICY)(_publicGO.activeSelf ? 0 : 1);

            App.proxy.guildProxy.CreateGuild(
                _inputField.text,
                (int)policy,
                _guildIconKeyRingMaster.asset_bundle_keyring_icon_path,
                (guildVO) => {
                    // Closes every open screen before the confirmation is shown.
                    ScreenManager.CloseAllScreen();
                    ConfirmWindow window = ConfirmWindow.Build("確認", guildVO.name + "を作成しました。", ()=>{

                        var screen = Instantiate(_guildScreen).GetComponent<GuildScreen>();
                        screen.Initialize(guildVO);
                        ScreenManager.Open(screen, true, false, true, true);

                    }, "閉じる");
                    WindowManager.OpenWithModal(window, true);
                }
            );
        }

        public void OnClickInputField()
        {

        }
    }
}
