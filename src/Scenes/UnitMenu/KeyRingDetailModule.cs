/*
 * Fills a key ring detail panel: name, equipment requirement, max level, passive abilities via
 * KeyRingAbilityModule, an icon, a favorite marker and an active skill section. The skill comes
 * from the ring's own active ability code when that is nonzero. Otherwise the level 1 ability of
 * the master's ability kind is shown with a grayscale material, and with neither the section is
 * hidden. OnClickDatailButton makes the same choice to open a skill detail window in a modal.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.SceneController;
using Scenes.Shared;
using System;
using UniLinq;
using Scenes.Produce;

namespace Scenes.UnitMenu
{
    public class KeyRingDetailModule : MonoBehaviour
    {
		[SerializeField]private CreateKeyRing _createKeyRing;
		[SerializeField]private Text _keyRingNameText;
		[SerializeField]private Text _required_kind;
		[SerializeField]private Text _maxLevelText;
		[SerializeField]private KeyRingAbilityModule _keyRingAbilityModule;
		[SerializeField]private Image _favoriteButtonImage;
		[SerializeField]private Sprite _favoriteSprite;
		[SerializeField]private Sprite _unfavoriteSprite;

		[SerializeField]private GameObject _skillGO;
		[SerializeField]private RawImage _skillIconImage;
		[SerializeField]private Text _skillNameText;
		[SerializeField]private Text _skillLevelText;
		[SerializeField]private GameObject _skillDatailWindowPrefab;

		private KeyRingIcon _keyRingIcon;
		private KeyRingVO _keyRingVO;

		public void SetData(KeyRingVO keyRingVO)
		{
			_keyRingVO = keyRingVO;
			SetRequired();
			_maxLevelText.text = keyRingVO.master.max_level.ToString();
			_keyRingNameText.text = _keyRingVO.master.name;			
			// Widens the name's rect to its preferred text width, keeping its height.
			_keyRingNameText.GetRectTransform().sizeDelta = new Vector2(_keyRingNameText.preferredWidth, _keyRingNameText.GetRectTransform().sizeDelta.y);
			
			_keyRingAbilityModule.SetAbility(_keyRingVO);
			
			// The icon is created once and reinitialized on later calls.
			if (_keyRingIcon == null) _keyRingIcon = _createKeyRing.CreateKeyRingItem(_keyRingVO);
			else _keyRingIcon.Initialize(_keyRingVO, false);
			if (_favoriteButtonImage != null) _favoriteButtonImage.sprite = (keyRingVO.favorited) ? _favoriteSprite : _unfavoriteSprite;			
			if(keyRingVO.active_ability_code != 0)
			{
				var abilityVO = MasterVO.Instance.ActiveAbilityMasterDic[keyRingVO.active_ability_code];
				SetSkillInfo(abilityVO);
				// Clears any grayscale material left by an earlier SetData on this reused panel.
				_skillIconImage.material = null;
			}
			else if(keyRingVO.master.active_ability_kind != ActiveAbilityDef.ABILITY_KIND_NONE)
			{
				// Falls back to the level 1 ability of the master's kind.
				var abilityVO = MasterVO.Instance.ActiveAbilityMasterVOs.First(x => x.kind == keyRingVO.master.active_ability_kind && x.level == 1);
				SetSkillInfo(abilityVO);
				_skillIconImage.material = SceneLoader.Instance.materials.grayScele;
			}
			else
			{
				_skillGO.SetActive(false);
			}
		}

		void SetSkillInfo(ActiveAbilityMasterVO abilityVO)
		{
			// Kept hidden until the bundle load finishes, so the previous texture is not shown in
			// the meantime.
			_skillIconImage.enabled = false;
			SceneLoader.Instance.LoadAssetBundleAsync(abilityVO.icon_image_path, (UnityEngine.Object asset) => {
				_skillIconImage.enabled = true;
				_skillIconImage.texture = asset as Texture2D;
			});
			_skillNameText.text = abilityVO.name;
			_skillLevelText.text = "Lv."+abilityVO.level.ToString();
			_skillGO.SetActive(true);
		}

		public void SetFavoriteButton(bool enable)
		{
			_favoriteButtonImage.gameObject.SetActive(enable);
		}

		private void SetRequired()
		{
			string s = _keyRingVO.master.equipmentRequired;
			// Breaks the line after the sixth character when there are at least seven: an
			// eight-character text becomes six characters, a newline, then two.
			if(s.Length >= 7)
				s = s.Insert(6, "\n");
				
			_required_kind.text = s;
		}

		public void OnClickDatailButton()
		{
			// With neither an active ability code nor an ability kind, nothing opens.
			if (_keyRingVO.active_ability_code != 0)
			{
				var abilityVO = MasterVO.Instance.ActiveAbilityMasterDic[_keyRingVO.active_ability_code];
				var datailWindow = Instantiate(_skillDatailWindowPrefab).GetComponent<SkillDatailWindow>();
				datailWindow.Initialize(abilityVO);
				WindowManager.OpenWithModal(datailWindow, true);			
			}
			else if (_keyRingVO.master.active_ability_kind != ActiveAbilityDef.ABILITY_KIND_NONE)
			{
				var abilityVO = MasterVO.Instance.ActiveAbilityMasterVOs.First(x => x.kind == _keyRingVO.master.active_ability_kind && x.level == 1);
				var datailWindow = Instantiate(_skillDatailWindowPrefab).GetComponent<SkillDatailWindow>();
				datailWindow.Initialize(abilityVO);
				WindowManager.OpenWithModal(datailWindow, true);			
			}
		}
    }
}
