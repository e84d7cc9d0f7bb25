/*
 * Fills the emblem detail panel from an EmblemVO: its name, the role icon with a bonus toggle or
 * status text, the ability list or the composing EXP, the icon, and the favorite sprite. A null
 * emblem hides these parts instead. The icon is created once through CreateEmblem, which destroys
 * itself, and later calls reinitialize that same icon. OnClickRoleBonusToggle flips the role bonus
 * flag and redraws the toggle and abilities for the emblem last passed to SetData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.UI;
using Jalriren.Core;
using Scenes.UnitMenu;

namespace Scenes.Shared
{
    // 記章詳細
    public class EmblemDetailModule : MonoBehaviour
    {
        [SerializeField]
        private CreateEmblem _createEmblem;

        [SerializeField]
        private Text _emblemNameText;
        [SerializeField]
        private KeyRingAbilityModule _emblemAbilityModule;
        // お気に入りボタン
        [SerializeField]
        private Image _favoriteButtonImage;
        [SerializeField]
        private Sprite _favoriteSprite;
        [SerializeField]
        private Sprite _unfavoriteSprite;
        [SerializeField]
        private RawImage _roleIcon;
        [SerializeField]
        private Sprite _toggleOnSprite;
        [SerializeField]
        private Sprite _toggleOffSprite;
        [SerializeField]
        private GameObject _roleBonusToggle;
        [SerializeField]
        private Image _roleBonusToggleImage;
        [SerializeField]
        private Text _roleBonusApplyText;   // 有効無効表示
        [SerializeField]
        private Image _roleBonusOnCherryImage;
        [SerializeField]
        private Image _roleBonusOffCherryImage;
        [SerializeField]
        private Text _roleBonusText;    // 職効果ONOFF表示

        [SerializeField]
        private Text _composingExpText;

        // クラスにアイコン画像貼り付けるのに使用
        private Dictionary<int, Texture2D> _roleAndIconDic;

        private EmblemIcon _emblemIcon;

        private EmblemVO _emblemVO;

        private bool _viewRoleBonus;

        void Awake()
        {
            // Maps each of the six roles to its plain icon. Role 0 is not a key, so SetData
            // handles it separately.
            _roleAndIconDic = new Dictionary<int, Texture2D>
            {
                { (int)EmblemMasterVO.ROLES.SWORD, SceneLoader.Instance.uiAssets.iconSwordPlain },
                { (int)EmblemMasterVO.ROLES.SPEAR, SceneLoader.Instance.uiAssets.iconSpearPlain },
                { (int)EmblemMasterVO.ROLES.AXE, SceneLoader.Instance.uiAssets.iconAxePlain },
                { (int)EmblemMasterVO.ROLES.BOW, SceneLoader.Instance.uiAssets.iconBowPlain },
                { (int)EmblemMasterVO.ROLES.MAGIC, SceneLoader.Instance.uiAssets.iconMagicPlain },
                { (int)EmblemMasterVO.ROLES.HEAL, SceneLoader.Instance.uiAssets.iconHealPlain }
            };
        }

        /// <summary>
        /// viewRoleBonus defaults to false, so each call resets the bonus view unless the caller
        /// passes true.
        /// </summary>
        public void SetData(EmblemVO emblemVO, bool viewRoleBonus = false)
        {
            _emblemVO = emblemVO;
            _viewRoleBonus = viewRoleBonus;
            // nullの時表示をさせない
            if (emblemVO == null)
            {
                _composingExpText.gameObject.SetActiveEx(false);

                // 初回アイコン生成前にnullだと、２種類アイコンが生成されて画面上に表示されてしまうため、条件分岐している
                if (_emblemIcon != null)
                {
                    // Before the first icon exists, the CreateEmblem object is what is on screen,
                    // so it is the one hidden; after creation that object is gone and the icon is
                    // hidden instead.
                    _emblemIcon.gameObject.SetActiveEx(false);
                }
                else if (_createEmblem != null)
                {
                    _createEmblem.gameObject.SetActiveEx(false);
                }
                _emblemAbilityModule.ClearAbilityList();
                if (_emblemNameText != null)
                {
                    _emblemNameText.gameObject.SetActiveEx(false);
                }
                _roleIcon.gameObject.SetActiveEx(false);
                _roleBonusText.gameObject.SetActiveEx(false);
                if (_roleBonusToggle != null)
                {
                    _roleBonusToggle.gameObject.SetActiveEx(false);
                }

                return;
            }

            //アイコン表示
            // 初回アイコン生成前にnullだと、２種類アイコンが生成されて画面上に表示されてしまうため、条件分岐している
            if (_emblemIcon != null)
            {
                // The same choice as the null branch: show the created icon, or the CreateEmblem
                // object until the icon exists.
                _emblemIcon.gameObject.SetActiveEx(true);
            }
            else if (_createEmblem != null)
            {
                _createEmblem.gameObject.SetActiveEx(true);
            }

            //乗利記章名表示
            if (_emblemNameText != null)
            {
                _emblemNameText.gameObject.SetActiveEx(true);
                _emblemNameText.text = _emblemVO.master.name;
                // The rect width is set to the text's preferred width and the height is kept, so
                // the name's rect fits the text.
                _emblemNameText.GetRectTransform().sizeDelta =
                    new Vector2(_emblemNameText.preferredWidth, _emblemNameText.GetRectTransform().sizeDelta.y);
            }

            //職ボーナスアイコン表示
            if (_emblemVO.master.role == 0)
            {
                // With role 0, no icon or toggle is shown, only a text.
                if (_roleBonusToggle != null) { _roleBonusToggle.gameObject.SetActiveEx(false); }
                _roleIcon.gameObject.SetActiveEx(false);
                _roleBonusText.gameObject.SetActiveEx(true);
                _roleBonusText.text = "なし";
            }
            else
            {
                _roleIcon.gameObject.SetActiveEx(true);
                // A non-zero role must be one of the six keys added in Awake.
                _roleIcon.texture = _roleAndIconDic[(int)_emblemVO.master.role];

                // With a toggle present, the toggle shows the on/off state; without one, a status
                // text shows it instead.
                if (_roleBonusToggle != null)
                {
                    _roleBonusToggle.gameObject.SetActiveEx(true);
                    _roleBonusToggleImage.sprite = _viewRoleBonus ? _toggleOnSprite : _toggleOffSprite;
                    _roleBonusApplyText.text = _viewRoleBonus ? "有効" : "無効";
                    // The two images switch by colour: in the on state the on image is white and
                    // the off image clear, and the reverse in the off state.
                    _roleBonusOnCherryImage.color = _viewRoleBonus ? Color.white : Color.clear;
                    _roleBonusOffCherryImage.color = _viewRoleBonus ? Color.clear : Color.white;
                    _roleBonusText.gameObject.SetActiveEx(false);
                }
                else
                {
                    _roleBonusText.gameObject.SetActiveEx(true);
                    _roleBonusText.text = _viewRoleBonus ? "発動中" : "未発動";
                }
            }

            // 記章の効果表示（合成素材記章の場合）
            if (_emblemVO.master.isComposingOnly)
            {
                // Composing-only emblems show their composing EXP in place of abilities, so the
                // ability list is cleared.
                _composingExpText.gameObject.SetActiveEx(true);
                _emblemAbilityModule.ClearAbilityList();

                _composingExpText.text = $"合成時 EXP+{_emblemVO.master.composing_exp}";
            }
            else
            {
                _composingExpText.gameObject.SetActiveEx(false);
                _emblemAbilityModule.SetAbility(_emblemVO.master, _viewRoleBonus);
            }

            if (_emblemIcon == null)
            {
                // The first call creates the icon; CreateEmblem destroys itself, so every later
                // call takes the else branch.
                _emblemIcon = _createEmblem.CreateEmblemItem(_emblemVO);
            }
            else
            {
                // Passes false so the detail icon never shows the equipped-unit face.
                _emblemIcon.Initialize(_emblemVO, false);
            }

            // お気に入りボタンの色替えのため
            if (_favoriteButtonImage != null)
            {
                // The sprite follows the emblem's favorited flag.
                _favoriteButtonImage.sprite = emblemVO.favorited ? _favoriteSprite : _unfavoriteSprite;
            }
        }

        public void SetFavoriteButton(bool enable)
        {
            _favoriteButtonImage.gameObject.SetActive(enable);
        }

        public void OnClickRoleBonusToggle()
        {
            // Redraws with the same visuals as SetData's toggle branch and uses _emblemVO from the
            // last SetData call.
            _viewRoleBonus = !_viewRoleBonus;

            _roleBonusToggleImage.sprite = _viewRoleBonus ? _toggleOnSprite : _toggleOffSprite;
            _roleBonusApplyText.text = _viewRoleBonus ? "有効" : "無効";
            _roleBonusOnCherryImage.color = _viewRoleBonus ? Color.white : Color.clear;
            _roleBonusOffCherryImage.color = _viewRoleBonus ? Color.clear : Color.white;

            _emblemAbilityModule.SetAbility(_emblemVO.master, _viewRoleBonus);

        }
    }
}
