/*
 * Drives a hold-to-level-up control: while the button is held, each frame turns the player's money
 * into experience for the unit, and on release the money spent is passed to the onReleased
 * callback. Initialize must run before the first press, because it sets the unit and callbacks and
 * binds _tmpExp to the gauge fill and _totalUseMoney to the remaining-money text. The per-frame
 * loop, those bindings and the release tweens all share _tmpExp and _totalUseMoney. _levelUpCnt
 * counts levels gained on top of job_level since the last Initialize or UpdateData.
 */
using System.Collections;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.Core;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;

namespace Scenes.UnitMenu
{
	public class LevelUpModule : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem _moneyParticle;

		[SerializeField]
		private ParticleSystem _levelUpPerticle;

		[SerializeField]
		private ShadingButton _shadingButton;

		[SerializeField]
		private Image _gauge;

		[SerializeField]
		private Text _moneyText;

		[SerializeField]
		private Text _levelText;

		private UnitVO _unitVO;

		/// <summary>
		/// Experience gathered toward the next pending level, in the same units as that level's
		/// requirement.
		/// </summary>
		private ReactiveProperty<float> _tmpExp = new ReactiveProperty<float>();

		/// <summary>
		/// Money spent since the last Initialize or UpdateData; the text shows player money minus
		/// this value.
		/// </summary>
		private ReactiveProperty<float> _totalUseMoney = new ReactiveProperty<float>();

		private int _levelUpCnt;

		private System.Action<UnitVO ,int> _onReleased;

		private System.Action<int> _onLevelUpEffect;

		private System.IDisposable _gaugeSubscription;

		private IEnumerator _popLevelEnumerator;

		private IEnumerator _scaleEnumerator;

		private void Awake()
		{
			_shadingButton.onPressed = OnPressed;
			_shadingButton.onReleased = OnReleased;

			_moneyParticle.Stop();
			_levelUpPerticle.Stop();
		}

		public void Initialize(UnitVO unitVO, System.Action<int> onLevelUpEffect, System.Action<UnitVO, int> onReleased)
		{
			_unitVO = unitVO;
			_tmpExp.Value = _unitVO.exp;
			_totalUseMoney.Value = 0.0f;
			_levelUpCnt = 0;
			_onReleased = onReleased;
			_onLevelUpEffect = onLevelUpEffect;

			_tmpExp.Subscribe(value =>
			{
				// When the master has no requirement for the pending level, the gauge keeps its
				// last fill.
				if (!App.core.nextJobExpMasters[_unitVO.exp_code].ContainsKey(_unitVO.job_level + _levelUpCnt))
				{
					return;
				}
				_gauge.fillAmount = value / App.core.nextJobExpMasters[_unitVO.exp_code][_unitVO.job_level + _levelUpCnt];
			});

			_totalUseMoney.Select(value => string.Format("{0:#,0}", App.core.playerVO.money - value)).SubscribeToText(_moneyText);
			_levelText.text = "Lv" + unitVO.job_level;
		}

		public void UpdateData(UnitVO unitVO)
		{
			_unitVO = unitVO;
			_tmpExp.Value = _unitVO.exp;
			_totalUseMoney.Value = 0.0f;
			_levelUpCnt = 0;

			_levelText.text = "Lv" + unitVO.job_level;
		}

		private void OnPressed()
		{	
			_moneyParticle.Play();
			Dispose();
			// Runs every frame while the button is held. It adds nothing once the pending level
			// reaches the player's rank, when no requirement exists for that level, or when the
			// money is used up.
			_gaugeSubscription = transform.UpdateAsObservable().Subscribe(_ =>
			{
				var expMaster = App.core.nextJobExpMasters;
				if (_unitVO.job_level + _levelUpCnt >= App.core.playerVO.rank)
				{
					return;
				}
				if (!expMaster[_unitVO.exp_code].ContainsKey(_unitVO.job_level + _levelUpCnt))
				{
					return;
				}
				if (App.core.playerVO.money - _totalUseMoney.Value <= 0)
				{
					return;
				}

				// The step scales with frame time; for example, a requirement of 500 at the first
				// multiplier and 60 fps gives about 8.3 per frame.
				var tmpUseMoney = UseMoneyPerSec() * Time.deltaTime;
				var missingExp = expMaster[_unitVO.exp_code][_unitVO.job_level + _levelUpCnt] - _tmpExp.Value;
				var levelUp = false;
				// A step larger than the missing amount is cut to the exact remainder, so
				// experience never overshoots into the next level.
				if (tmpUseMoney >= missingExp)
				{
					tmpUseMoney = missingExp;
					levelUp = true;
				}
				// This clamp runs after the level-up clamp and can shrink the step, so levelUp
				// is re-evaluated against the shrunken step.
				if (App.core.playerVO.money - (_totalUseMoney.Value + tmpUseMoney ) <= 0)
				{
					tmpUseMoney = App.core.playerVO.money - _totalUseMoney.Value;
					levelUp = tmpUseMoney >= missingExp;
				}

				if (levelUp)
				{
					_levelUpCnt ++;
					// The step was already clamped to the missing amount, so the new level starts
					// from zero with no carry-over.
					_tmpExp.Value = 0;

					_levelUpPerticle.Play();

					// Stops a running pop animation before starting a new one, so two coroutines
					// never scale the level text at once.
					if(_popLevelEnumerator != null){
						StopCoroutine(_popLevelEnumerator);
					}
					_popLevelEnumerator = PopLevel();
					StartCoroutine(_popLevelEnumerator);

					if(_onLevelUpEffect != null){
						_onLevelUpEffect(_levelUpCnt);
					}
				}
				else
				{
					_tmpExp.Value += tmpUseMoney;
				}
				// Counted in both branches, so the money paid to finish a level is included in the
				// total.
				_totalUseMoney.Value += tmpUseMoney;
			});

			_scaleEnumerator = Scaling();
			StartCoroutine(_scaleEnumerator);
		}

		private IEnumerator Scaling()
		{
			// Loops until stopped through Dispose. It stretches the money text vertically to 1.0,
			// 1.2, 1.4, then back through 1.4, 1.2, 1.0, with 0.04 s per step and a 0.1 s pause
			// between cycles.
			var wait1 = new WaitForSeconds(0.1f);
			var wait2 = new WaitForSeconds(0.04f);

			while (true)
			{
				// 大きくなる
				for (int i = 0; i < 3; i++)
				{
					float scale = 1.0f + 0.2f * i;
					_moneyText.transform.localScale = new Vector3(1, scale, 1);
					yield return wait2;
				}

				// 小さくなる
				for (int i = 0; i < 3; i++)
				{
					float scale = 1.4f - 0.2f * i;
					_moneyText.transform.localScale = new Vector3(1, scale, 1);
					yield return wait2;
				}
				yield return wait1;
			}
		}

		private IEnumerator PopLevel()
		{
			// Shows the new level number, then stretches the text tall and narrow (Y 1 to 3, X 1
			// to 0.8) and back to (1, 1) over six 0.02 s steps.
			var wait = new WaitForSeconds(0.02f);
			_levelText.text = "Lv" + (_unitVO.job_level + _levelUpCnt);

			// 上に伸びる
			for (int i = 0; i < 3; i++)
			{
				float scaleY = 1.0f + 1.0f * i;
				float scaleX = 1.0f - 0.1f * i;
				_levelText.transform.localScale = new Vector3(scaleX, scaleY, 1);
				yield return wait;
			}
			// 戻る
			for (int i = 0; i < 3; i++)
			{
				float scaleX = 0.8f + 0.1f * i;
				float scaleY = 3.0f - 1.0f * i;
				_levelText.transform.localScale = new Vector3(scaleX, scaleY, 1);
				yield return wait;
			}
		}

		private void OnReleased()
		{
			Dispose();

			_moneyParticle.Stop();

			float diffV = 0;
			int diffExp = 0;
			// With no level gained, the tweens bring money spent back to 0 and experience back to
			// the unit's stored exp. Otherwise the money put into the unfinished level is
			// subtracted, so only completed levels are paid: 1200 spent with 200 in the current
			// level reports 1000.
			if (_levelUpCnt == 0)
			{
				diffV = 0.0f;
				diffExp = _unitVO.exp;
			}
			else
			{
				diffV = _totalUseMoney.Value - _tmpExp.Value;
				diffExp = 0;
			}
			// Each tween animates a ReactiveProperty's Value over 0.1 s, so the bound gauge and
			// money text follow it.
			var tweenConfigMoney = new GoTweenConfig();
			tweenConfigMoney.floatProp("Value", diffV);
			Go.to(_totalUseMoney, 0.1f, tweenConfigMoney);

			var tweenConfigExp = new GoTweenConfig();
			tweenConfigExp.floatProp("Value", diffExp);
			Go.to(_tmpExp, 0.1f, tweenConfigExp);

			// The money for whole levels, summed from per-frame deltaTime steps, is rounded to
			// the whole amount it stands for.
			_onReleased(_unitVO, Mathf.RoundToInt(diffV));
		}

		private float UseMoneyPerSec()
		{
			var expMaster = App.core.nextJobExpMasters;
			if(!expMaster[_unitVO.exp_code].ContainsKey(_unitVO.job_level + _levelUpCnt)){
				return 0;
			}
			// The multiplier grows by 0.4 per level gained: 1.0, 1.4, 1.8 and so on. It caps at 6
			// from the 13th level on, where 1 + 0.4 * 13 = 6.2.
			var countPers = (100 + 40 * _levelUpCnt ) * 0.01f;
			if (countPers > 6)
			{
				countPers = 6;
			}
			return App.core.nextJobExpMasters[_unitVO.exp_code][_unitVO.job_level + _levelUpCnt] * countPers;
		}

		/// <summary>
		/// Stops the per-frame spending and the money pulse and resets both texts to normal scale.
		/// Called when a new hold starts and on release.
		/// </summary>
		private void Dispose()
		{
			if (_gaugeSubscription != null)
			{
				_gaugeSubscription.Dispose();
				_gaugeSubscription = null;
			}

			if (_scaleEnumerator != null)
			{
				StopCoroutine(_scaleEnumerator);
				_scaleEnumerator = null;
			}

			if (_popLevelEnumerator != null){
				StopCoroutine(_popLevelEnumerator);
				_popLevelEnumerator = PopLevel();
			}
			_levelText.transform.localScale = new Vector3(1, 1, 1);
			_moneyText.transform.localScale = new Vector3(1, 1, 1);
		}
	}
}
