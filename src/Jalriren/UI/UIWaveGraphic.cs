/*
 * Scales its transform up in a repeating ramp while enabled and resets it when disabled.
 */
using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// グラフィックを波紋のように広げるアニメーション（使用可能なスキルアイコン用）。
	/// 無効にすると元の大きさに戻る。
	/// </summary>
	public class UIWaveGraphic : MonoBehaviour
	{
		const float WAVE_SEC = 1.0f;		// 1回の波の時間
		const float WAVE_SCALE = 0.3f;		// 波の広がり（元の大きさに対する割合）

		private float _time;

		void OnEnable()
		{
			_time = 0f;
		}

		void Update()
		{
			_time = (_time + Time.deltaTime) % WAVE_SEC;
			// Grows linearly from 1 to 1.3 over each second, then snaps back to 1; at time 0.5 the
			// scale is 1.15, and z stays 1.
			float scale = 1f + WAVE_SCALE * (_time / WAVE_SEC);
			transform.localScale = new Vector3(scale, scale, 1f);
		}

		void OnDisable()
		{
			transform.localScale = Vector3.one;
		}
	}
}
