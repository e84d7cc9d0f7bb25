/*
 * Modal profile window showing the player's ID, editable name, equipped title, rank, experience
 * progress and favourite-unit face icon, all read from App.core.playerVO in Initialize. Name edits
 * have surrogate characters stripped as they are typed, and the name reverts to the last non-blank
 * value when editing ends. The new name is sent to the server only on closing, and only if it
 * differs from the stored name. The icon and title buttons open their selection screen or window
 * and then close this one, so these paths and a tap on the modal background all pass through that
 * name check.
 */
using UnityEngine;
using Jalriren.Core;
using System;
using Scenes.Shared;
using Jalriren.VO;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// プロフィール画面ウィンドウ
    /// </summary>
    public class ProfileWindow : WindowBase
    {
        [SerializeField]
        private InputField _playerNameEdit;
        [SerializeField]
        private Text _playerId;

        [SerializeField]
        private ProfileFaceIcon _profileIcon;
        
        //プレイヤーの所有称号
        [SerializeField]
        private Text _playerTitle;

        [SerializeField]
        private Text _playerRank;

        [SerializeField]
        private Text _expValue;

        [SerializeField]
        private Image _expGauge;

        [SerializeField]
        private GameObject _favoriteUnitSelectScreenPrefab;

        [SerializeField]
        private GameObject _titleSelectWondowPrefab;

        //名前入力で、値の退避
        private string _beforeName;

        // モーダルバックがタップされた場合の処理
        public override System.Action onClickModal
        {
            // Tapping the modal background closes the window the same way as the close button,
            // including sending a changed name.
            get { return () => OnClickCloseButton(); }
        }

        public void Initialize()
        {
            PlayerVO player = App.core.playerVO;

            // 次のランクまでの必要経験値
            int nextRankExpDist = player.rank_up_exp - player.current_rank_exp;
            // Clamped so the label never shows a negative remainder; for example, 1200 current
            // experience against 1000 needed shows 0 EXP instead of -200.
            if(nextRankExpDist < 0)
            {
                nextRankExpDist = 0;
            }
            //フレンドID
            _playerId.text = "ID " + player.display_id.PadLeft(9, '0');

            // 名前
            _playerNameEdit.text = player.name;
            // Last non-blank name, restored by CheckNullContext when the field ends up blank.
            _beforeName = player.name;
            // 称号
            string playerTitle = string.Empty;

            // A setting_title_code missing from the title master, such as 0 after the title is
            // removed, leaves the title text empty.
            if(MasterVO.Instance.TitleMasterDic.ContainsKey(player.setting_title_code))
            {
                playerTitle = MasterVO.Instance.TitleMasterDic[player.setting_title_code].name;
            }
            _playerTitle.text = "称号：" + playerTitle;
            // ランク
            _playerRank.text = "RANK " + player.rank;
            // 経験値ゲージ
            _expGauge.fillAmount = (float)player.current_rank_exp / player.rank_up_exp;
            //経験値
            _expValue.text = "あと" + nextRankExpDist + "EXP";

            // Surrogate characters are removed on every change, and a blank name is reverted when
            // editing ends.
            _playerNameEdit.onValueChanged.AddListener(_ => 
                {
                    DeleteSurrogateText();
                });
            _playerNameEdit.onEndEdit.AddListener(_ =>
                {
                    CheckNullContext();
                });

            _profileIcon.SetUnitFaceIcon(player.favorite_appearance_code);
        }

        /// <summary>
        /// ボタン押下時の処理[アイコン変更]
        /// </summary>
        public void OnClickChangeIconButton()
        {

            // The screen is initialized before it is opened, and this window closes right away;
            // FavoriteUnitSelectScreen opens a fresh profile window when it closes.
            FavoriteUnitSelectScreen screen = Instantiate(_favoriteUnitSelectScreenPrefab).GetComponent<FavoriteUnitSelectScreen>();
            screen.Initialize();
            ScreenManager.Open(screen, true, false, true, true);
            OnClickCloseButton();
        }

        /// <summary>
        /// ボタン押下時の処理[称号リスト]
        /// </summary>
        public void OnClickTitleListButton()
        {
            // The title window is built only in the server callback, while this window closes at
            // once without waiting for the response.
            App.proxy.titleProxy.ConfilmTitle((titles)=>
                {
                    SceneLoader.Instance.mainOverlay.HideContentListButtons();
                    var window = Instantiate(_titleSelectWondowPrefab).GetComponent<TitleListWindow>();
                    window.Initialize(titles);
                    ScreenManager.Open(window, false, true, true, true);
                });
            OnClickCloseButton();
        }

        /// <summary>
        /// サロゲートペア文字除去処理
        /// </summary>
        public void DeleteSurrogateText()
        {
            var playerName = string.Empty;
            // Drops every UTF-16 surrogate code unit, so characters outside the Basic Multilingual
            // Plane vanish entirely; for example, "A😀B" becomes "AB".
            foreach (var letter in _playerNameEdit.text.ToCharArray())
            {
                if (!char.IsSurrogate(letter))
                {
                    playerName += letter;
                }
            }
            _playerNameEdit.text = playerName;
        }

        /// <summary>
        /// 名前欄が、サロゲートペアのみでnullになった場合に、
        /// 入力前に退避しておいた値に戻す処理
        /// </summary>
        public void CheckNullContext()
        {
            //原因不明のnullも含むせいかテキストが空白になっている
            if (_playerNameEdit.text.Length == 0 || _playerNameEdit.text.Trim().Equals(string.Empty))
            {
                // Blank or whitespace-only input, such as a name that was only emoji before
                // stripping, falls back to the last non-blank value.
                _playerNameEdit.text = _beforeName;
            }
            else
            {
                // 値が入力されている場合は、退避
                _beforeName = _playerNameEdit.text;
            }
        }

        /// <summary>
        /// ボタン押下時の処理[閉じる]
        /// </summary>
        public void OnClickCloseButton()
        {
            // Only a changed name is sent, and no callback is passed, so the window closes without
            // waiting for the server.
            if (_playerNameEdit.text != App.core.playerVO.name)
            {
                App.proxy.playerProxy.UpdateName(_playerNameEdit.text, null);
            }
            Close();
        }

        protected override void Dispose()
        {
            base.Dispose();
            // The GameObject is destroyed after base cleanup, so each opening instantiates a new
            // window from its prefab.
            Destroy(gameObject);
        }

        public void OnClickInputField()
        {
        }
    }
}
