/*
 * Fills a key ring detail window from master data for one item code: name, required equipment,
 * maximum level, the ability set at first level and a projected set at maximum, and the active
 * skill's cost and recast at both ends. The projected set is built as a throwaway KeyRingVO that
 * is never stored. Without an active skill the skill panel is hidden and the window narrowed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using Scenes.UnitMenu;

namespace Scenes.Shared
{
	public class KeyRingStatusWindow : WindowBase
	{
		[SerializeField] Text _keyRingName;
		[SerializeField] Text _equipment;
		[SerializeField] Text _maxLevel;
		[SerializeField] CreateKeyRing _createkeyRing;
		[SerializeField] KeyRingAbilityModule _firstKeyRingAbilityModule;
		[SerializeField] KeyRingAbilityModule _lastKeyRingAbilityModule;
		[SerializeField] GameObject _windowGO;
		[SerializeField] GameObject _skillDetailGO;
		[SerializeField] RawImage _skillIconImage;
		[SerializeField] Text _skillNameText;
		[SerializeField] Text _firstskillMPText;
		[SerializeField] Text _firstskillCTText;
		[SerializeField] Text _lastskillMPText;
		[SerializeField] Text _lastskillCTText;

		public void Initialize(int itemCode)
		{
			// Throws if itemCode has no master entry.
			KeyRingMasterVO keyRingMasterVO = App.core.keyRingMasterDic[itemCode];
			_keyRingName.text = keyRingMasterVO.name;
			_createkeyRing.CreateKeyRingItem(keyRingMasterVO);
			_equipment.text = keyRingMasterVO.equipmentRequired;
			_maxLevel.text = "(Lv." + keyRingMasterVO.max_level.ToString() + ")";
			_firstKeyRingAbilityModule.SetAbility(keyRingMasterVO);

			//	後半パッシブ所怨
			KeyRingVO keyRingVO = new KeyRingVO();
			keyRingVO.passiveAbilityCodes = new List<int>();
			// Passive codes are added only when the passive master knows them, so unknown codes
			// are dropped.
			if (App.core.passiveAbilityMasterDic.ContainsKey(keyRingMasterVO.first_passive_ability_code))
			{
				keyRingVO.passiveAbilityCodes.Add(keyRingMasterVO.first_passive_ability_code);
			}
			if (App.core.passiveAbilityMasterDic.ContainsKey(keyRingMasterVO.second_passive_ability_code))
			{
				keyRingVO.passiveAbilityCodes.Add(keyRingMasterVO.second_passive_ability_code);
			}
			if (MasterVO.Instance.KeyRingComposingMasterDic.ContainsKey(itemCode))
			{
				List<KeyRingComposingMasterVO> keyRingComposingMasterVOs = MasterVO.Instance.KeyRingComposingMasterDic[itemCode];
				// Sorting by weight descending and taking the last element yields a lowest-weight
				// entry; its passive is then added max_level minus 1 times, e.g. four copies for
				// max_level 5 and none when max_level is 1 or less.
				int passiveAbilityCode = keyRingComposingMasterVOs.OrderByDescending(y => y.weight).Last().passive_ability_code;
				for (int i = 0; i < keyRingMasterVO.max_level - 1; ++i)
				{
					keyRingVO.passiveAbilityCodes.Add(passiveAbilityCode);
				}
			}
			_lastKeyRingAbilityModule.SetAbility(keyRingVO);

			if (keyRingMasterVO.active_ability_kind != 0)
			{
				ActiveAbilityMasterVO firstActiveAbilityMaterVO = MasterVO.Instance.ActiveAbilityMasterVOs.First(x => x.kind == keyRingMasterVO.active_ability_kind && x.level == 1);
				// First throws when nothing matches, so the master must hold level 1 and level
				// max_level minus 4 for this kind; max_level 10 looks up level 6.
				ActiveAbilityMasterVO lastActiveAbilityMaterVO = MasterVO.Instance.ActiveAbilityMasterVOs.First(x => x.kind == keyRingMasterVO.active_ability_kind && x.level == (keyRingMasterVO.max_level - 4));

				// The icon stays hidden until the asset bundle load assigns its texture.
				_skillIconImage.enabled = false;
				SceneLoader.Instance.LoadAssetBundleAsync(firstActiveAbilityMaterVO.icon_image_path, (asset) => {
					_skillIconImage.enabled = true;
					_skillIconImage.texture = (Texture2D)asset;
				});
				_skillNameText.text = firstActiveAbilityMaterVO.name;
				_firstskillMPText.text = firstActiveAbilityMaterVO.mp.ToString();
				_firstskillCTText.text = firstActiveAbilityMaterVO.recast_sec.ToString();
				_lastskillMPText.text = lastActiveAbilityMaterVO.mp.ToString();
				_lastskillCTText.text = lastActiveAbilityMaterVO.recast_sec.ToString();
			}
			else
			{
				_skillDetailGO.SetActive(false);
				// Fixes the width at 400 while keeping the current height.
				_windowGO.GetRectTransform().sizeDelta = new Vector2(400, _windowGO.GetRectTransform().sizeDelta.y);
			}
		}

		public void OnClickCloseButton()
		{
			this.AnimationClose();
		}
		protected override void Dispose ()
		{
			base.Dispose ();
			Destroy(this.gameObject);
		}
	}
}
