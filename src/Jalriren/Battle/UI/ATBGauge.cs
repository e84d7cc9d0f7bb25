/*
 * Shows a unit's ATB progress as a gauge fill and a rotating stick: Initialize stores the unit and
 * shows both, UpdateGauge redraws from the unit's state, and Clear zeroes the gauge and hides
 * both.
 */
using UnityEngine;
using Jalriren.Battle.Unit;
using UnityEngine.UI;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// ATB進捗ゲージの表示
	/// </summary>
	public class ATBGauge : MonoBehaviour
	{
		[SerializeField] Image _gaugeImage;
		[SerializeField] RectTransform _stickRT;
		[SerializeField] Image _flashImage;

		private GoTweenConfig	_flashConfig;

		private PlayerBattleUnitInfo _unitInfo;

		void Awake(){
			_flashConfig = new GoTweenConfig();
			_flashConfig.colorProp("color", Color.white, false);
		}

		public void Initialize(PlayerBattleUnitInfo a_unitInfo)
		{
			_unitInfo = a_unitInfo;
			_stickRT.gameObject.SetActive(true);
			_gaugeImage.gameObject.SetActive(true);
		}

		public void Clear()
		{
			SetATBGauge(0);
			_stickRT.gameObject.SetActive(false);
			_gaugeImage.gameObject.SetActive(false);
		}

		public void UpdateGauge()
		{
			// A dead unit reads as empty and a stunned living unit as full, whatever its ATB
			// value.
			if (_unitInfo.alive) {
				if (_unitInfo.hasStun) {
					SetATBGauge (1);
				} else {
					SetATBGauge (_unitInfo.nowATBPercent);
				}
			} else {
				SetATBGauge (0);
			}
		}
		
		void SetATBGauge(float percent)
		{
			// Percent 0 to 1 maps to fill 0.25 to 0.75 and stick angle 45 to -45 degrees; 0.5
			// gives fill 0.5 and angle 0.
			_gaugeImage.fillAmount = 0.25f + 0.50f * percent;
			_stickRT.localRotation = Quaternion.Euler(new Vector3(0,0,45f - 90f * percent));
		}

		public void Flash(){
		}
	}
}
