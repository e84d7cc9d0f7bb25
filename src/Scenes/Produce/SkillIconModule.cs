/*
 * Fills a skill icon from an ActiveAbilityMasterVO through the base class's SetSkillListItem, then
 * sets the name with its level, for example "name Lv.2", and the description.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Scenes.UnitMenu;

namespace Scenes.Produce {

	public class SkillIconModule : SkillIconBase {

		[SerializeField]
		Text _skillNameText;

		[SerializeField]
		Text _skillDescriptionText;

		public void Initialize(ActiveAbilityMasterVO abilityVO) {
				
			SetSkillListItem(this.gameObject, abilityVO);

			_skillNameText.text = abilityVO.name + " Lv." + abilityVO.level;
			_skillDescriptionText.text = abilityVO.description;
		}
	}
}
