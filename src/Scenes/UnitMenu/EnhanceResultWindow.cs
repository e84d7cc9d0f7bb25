/*
 * Result popup for an enhancement. It shows the new unit's face icon, the power before and after,
 * and a message when equipment slots were added. It plays a success sound when initialized.
 */
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.VO;
using Jalriren.SceneController;
using AudioContainer = Jalriren.Sound.SEContainer;
using Jalriren.Sound;

namespace Scenes.UnitMenu
{
	public class EnhanceResultWindow : WindowBase
	{
		[SerializeField]
		GameObject _unitFaceIconPrefab;
		[SerializeField]
		Transform _unitFaceIconParent;
		[SerializeField]
		Text _beforePowerText;
		[SerializeField]
		Text _afterPowerText;
		[SerializeField]
		Text _KeyRingEquipmentSlotText;
		[SerializeField]
		AudioContainer _mitamaSuccessSE;
		System.Action _enhance;

		public void Initialize(UnitVO unitVO, UnitVO newUnitVO)
		{
			var unitFaceIcon = Instantiate(_unitFaceIconPrefab).GetComponent<UnitFaceIcon>();
			unitFaceIcon.Initialize(newUnitVO, 0);
			unitFaceIcon.transform.SetParent(_unitFaceIconParent, false);
			_beforePowerText.text = unitVO.power.ToString();
			_afterPowerText.text = newUnitVO.power.ToString();

			// Example: 3 slots before and 4 after gives 1, which shows the message. Zero or a drop
			// clears the text.
			int keyRingCount = newUnitVO.max_key_ring_count - unitVO.max_key_ring_count;

			if(keyRingCount >= 1)
			{
				_KeyRingEquipmentSlotText.text = "人形の装備枠が" + keyRingCount.ToString() + "つ増えました";
			}
			else
			{
				_KeyRingEquipmentSlotText.text = string.Empty;
			}

			_mitamaSuccessSE.PlaySE();
		}

		protected override void Dispose ()
		{
			// The window's GameObject is destroyed after the base disposal.
			base.Dispose ();
			Destroy(gameObject);
		}

		public void OnclickCloseButton()
		{
			AnimationClose();
		}
	}
}
