/*
 * Window that shows one active ability through its SkillIconModule and closes with the base
 * animation. Dispose destroys the GameObject after the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.SceneController;

namespace Scenes.Produce {
	public class SkillDatailWindow : WindowBase {
		[SerializeField]
		SkillIconModule _skillIcon;

		public void Initialize(ActiveAbilityMasterVO abilityVO) {
			_skillIcon.Initialize(abilityVO);
		}

		public void OnClickCloseButton() {
			AnimationClose();
		}

		#region implemented abstract members of WindowBase

		protected override void Dispose ()
		{
			base.Dispose ();
			Destroy(this.gameObject);
		}
		#endregion
	}
}
