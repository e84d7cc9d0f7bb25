/*
 * One entry in the avatar list, shown either for an avatar master (an outfit) or for a unit's
 * normal look. Both SetData overloads activate the entry, start loading the character chip
 * asynchronously and wire the click action. The master overload also checks whether the player
 * owns an avatar with that appearance code, showing level and bonus badges if so and grayscale
 * materials if not. UpdateData repeats the ownership part after the avatar changes, and OnDestroy
 * releases the chip load subscription.
 */
using System;
using Jalriren.Core;
using Jalriren.SwfMovieClip;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
    public class AvatarListItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage _star;
        [SerializeField]
        private Text _starText;
        [SerializeField]
        private Image _bgImage;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Material _grayScale;
        [SerializeField]
        private ShikihimeMovieClip _movieClip;
        [SerializeField]
        private GameObject _avatarBonusDateInfoGO;
        [SerializeField]
        private GameObject _avatarBonusLevelGO;

        /// <summary>
        /// Kept from the chip load request so OnDestroy can dispose it.
        /// </summary>
        private IDisposable _charChipLoadSubscription;
        private AvatarMasterVO _avatarMasterVO;

        /// <summary>
        /// 通常衣装の場合は0
        /// </summary>
        public int avatarAppearanceCode
        {
            get
            {
                return _avatarMasterVO == null ? 0 : _avatarMasterVO.appearance_code;
            }
        }

        public void SetData(AvatarMasterVO avatarMasterVO, Action onClick)
        {
            _avatarMasterVO = avatarMasterVO;
            // Ownership is matched by appearance code, not by avatar id, and is null when the
            // player owns none with that code.
            AvatarVO avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _avatarMasterVO.appearance_code);

            gameObject.SetActive(true);
            // When the asset arrives, the clip is shown on the stay_f label and stopped there, so
            // the chip stands still.
            _charChipLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(_avatarMasterVO.chip_path, (asset => {
                MovieClipAsset movieClipAsset = (asset as GameObject).GetComponent<MovieClipAsset>();
                _movieClip.gameObject.SetActive(true);
                _movieClip.Initialize(movieClipAsset);
                _movieClip.GotoAndPlay("stay_f");
                _movieClip.Stop();
            }));

            if (avatarVO != null)
            {
                _star.gameObject.SetActive(true);
                _starText.text = avatarVO.master.level.ToString();
                // Owned and unowned entries are both clickable; AddListener appends, so each
                // SetData call adds one more listener.
                _button.onClick.AddListener(() => onClick());

                if (avatarVO.has_drop_bonus)
                {
                    _avatarBonusDateInfoGO.SetActive(true);
                    // Remaining days and bonus level are written into children found by name under
                    // the two badge objects.
                    _avatarBonusDateInfoGO.FindDeep("AvatarDate", true).GetComponent<Text>().text = "あと" + avatarVO.bonus_remain_day_count  + "日";
                    _avatarBonusLevelGO.SetActive(true);
                    _avatarBonusLevelGO.FindDeep("LevelText", true).GetComponent<Text>().text = avatarVO.bonus_level.ToString();
                }
                else
                {
                    _avatarBonusDateInfoGO.SetActive(false);
                    _avatarBonusLevelGO.SetActive(false);
                }
            }
            else
            {
                _button.onClick.AddListener(() => onClick());
                _star.gameObject.SetActive(false);
                // Unowned outfits get the grayscale material on both the chip and the background.
                _movieClip.GetComponent<RawImage>().material = _grayScale;
                _bgImage.material = _grayScale;
            }
        }

        /// <summary>
        /// Normal-look entry: uses the unit's original chip and leaves _avatarMasterVO null, so
        /// avatarAppearanceCode returns 0.
        /// </summary>
        public void SetData(UnitVO unitVO, Action onClick)
        {
            gameObject.SetActive(true);
            _charChipLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(unitVO.original_chip_path, (asset => {
                MovieClipAsset movieClipAsset = (asset as GameObject).GetComponent<MovieClipAsset>();
                _movieClip.gameObject.SetActive(true);
                _movieClip.Initialize(movieClipAsset);
                _movieClip.GotoAndPlay("stay_f");
                _movieClip.Stop();
            }));
            _star.gameObject.SetActive(false);
            _button.onClick.AddListener(() => onClick());
        }

        /// <summary>
        /// アバター独自の要素に変化があった時に呼ぶ
        /// </summary>
        public void UpdateData()
        {
            // Needs the master set by SetData(AvatarMasterVO); on the normal-look entry
            // _avatarMasterVO is null.
            AvatarVO avatarVO = App.core.playerVO.avatars.Find(a => a.master.appearance_code == _avatarMasterVO.appearance_code);
            if (avatarVO != null)
            {
                _star.gameObject.SetActive(true);
                _starText.text = avatarVO.master.level.ToString();

                if (avatarVO.has_drop_bonus)
                {
                    _avatarBonusDateInfoGO.SetActive(true);
                    _avatarBonusDateInfoGO.FindDeep("AvatarDate", true).GetComponent<Text>().text = "あと" + avatarVO.bonus_remain_day_count + "日";
                    _avatarBonusLevelGO.SetActive(true);
                    _avatarBonusLevelGO.FindDeep("LevelText", true).GetComponent<Text>().text = avatarVO.bonus_level.ToString();
                }
                else
                {
                    _avatarBonusDateInfoGO.SetActive(false);
                    _avatarBonusLevelGO.SetActive(false);
                }
            }
            else
            {
                _star.gameObject.SetActive(false);
                _movieClip.GetComponent<RawImage>().material = _grayScale;
                _bgImage.material = _grayScale;
            }
        }

        public void OnDestroy()
        {
            // Reset to null so a second call does nothing.
            if (_charChipLoadSubscription != null)
            {
                _charChipLoadSubscription.Dispose();
                _charChipLoadSubscription = null;
            }
        }
    }
}
