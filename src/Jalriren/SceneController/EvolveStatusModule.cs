/*
 * Shows the evolved unit's status with the gain per stat and plays the evolve voice. If Initialize
 * gets a super-evolve action, WaitAbleToClose runs it after 1 s. Closing is then blocked for 4
 * more seconds. Without the action the lock lasts 2 s. A tap after that fades a black filter to
 * opaque over 0.4 s, restores the main overlay and returns from the screen.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Scenes.Shared;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.UnitMenu;

namespace Jalriren.SceneController
{
	public class EvolveStatusModule : MonoBehaviour
	{
		const float MOVE_UNIT_TIME = 0.4f;

		const float MOVE_DIFF_STATUS_TIME = 0.1f;

		UnitVO _unitVO;

		UnitVO _afterUnitVO;

		[SerializeField]
		Text _jobName;

		[SerializeField]
		StatusAssignment _statusValues;

		[SerializeField]
		StatusAllocation _diffValues;

		[SerializeField]
		Image _blackFilterImage;

		/// <summary>
		/// Tweened by GoKit through its Value property. The subscription mirrors it onto the
		/// filter's alpha.
		/// </summary>
		UniRx.ReactiveProperty<float> _alpha = new UniRx.ReactiveProperty<float>(0);

		System.Action _superEvolveEffect;

		bool _ableToClose = false;

		public void Initialize(UnitVO unitVO, UnitVO afterUnitVO, string loadedVoicePath, System.Action superEvolveEffect = null)
		{
			_unitVO = unitVO;
			_afterUnitVO = afterUnitVO;

			_superEvolveEffect = superEvolveEffect;

			App.sceneLoader.mainOverlayGO.SetActive(false);

			// The base values show the pre-evolve unit. The gains come from Animation.
			_statusValues.SetData(unitVO);

			_jobName.text = afterUnitVO.name;

			StartCoroutine(WaitAbleToClose());

			SoundManager.Instance.PlayVoice(loadedVoicePath); 

			Animation();

			// Subscribing pushes the current 0 at once, so the filter starts clear.
			_alpha.Subscribe(a => 
				{
					_blackFilterImage.color = new Color(0, 0, 0, a);
				});
		}

		void Animation()
		{
			// Both status lookups index the job attribute masters by base job code and then job
			// level.
			var _statusVO = App.core.jobAttributeMasters[_unitVO.base_job_attribute_code][_unitVO.job_level].statusVO;
			var _afterStatusVO = App.core.jobAttributeMasters[_afterUnitVO.base_job_attribute_code][_afterUnitVO.job_level].statusVO;

			StatusVO _diffStatusVO = StatusVO.GetDiffStatusVO(_statusVO,_afterStatusVO);

			// Both timing arguments get the same 0.1 s value.
			_diffValues.Initialize(_diffStatusVO, MOVE_DIFF_STATUS_TIME, MOVE_DIFF_STATUS_TIME);
		}

		GoTween FadeAlpha(float alpha)
		{
			var config = new GoTweenConfig();
			// The tween targets the property by its name, "Value".
			config.floatProp("Value", alpha);

			return Go.to(_alpha, MOVE_UNIT_TIME, config);
		}

		IEnumerator WaitAbleToClose()
		{
			if(_superEvolveEffect == null) 
			{
				yield return new WaitForSeconds(2f);
				_ableToClose = true; 
			}
			else
			{
				yield return new WaitForSeconds(1f);
				_superEvolveEffect.Invoke();
				yield return new WaitForSeconds(4f);
				_ableToClose = true;
			}
		}

		public void OnClickScreen()
		{
			if(!_ableToClose)
			{
				return;	
			}

			// Cleared before the tween starts, so repeated taps during the fade do nothing.
			_ableToClose = false;

			var goTween = FadeAlpha(1);
			goTween.setOnCompleteHandler(t => 
				{
					// The tween is destroyed in its own completion handler before returning from
					// the screen.
					t.destroy();
					App.sceneLoader.mainOverlayGO.SetActive(true);
					
					ScreenManager.Return();
				});
			goTween.play();
		}
	}
}
