/*
 * Counts a battle time limit down by frame time and shows the time left as text. A limit of zero
 * or less hides the text, never runs and never times out. StopTimer only freezes the count, so
 * isTimeUp still reports a limit that has already run out.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Util;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// バトルの制限時間
	/// </summary>
	public class BattleTimer : MonoBehaviour
	{
		[SerializeField] private Text timeText;

		private float _leftSec;
		private bool _running;
		private bool _limited;

		/// <summary>
		/// 制限時間（秒）で数え始める。0以下なら制限なし。
		/// </summary>
		public void StartTimer(int a_limitSec)
		{
			_limited = (a_limitSec > 0);
			_running = _limited;
			_leftSec = a_limitSec;
			UpdateText();
		}

		public void StopTimer()
		{
			_running = false;
		}

		public bool isTimeUp()
		{
			return _limited && _leftSec <= 0f;
		}

		void Update()
		{
			if (!_running)
			{
				return;
			}
			// Clamped at zero, so the display never goes negative and isTimeUp is true from the
			// frame the time runs out.
			_leftSec = Mathf.Max(0f, _leftSec - Time.deltaTime);
			if (_leftSec <= 0f)
			{
				_running = false;
			}
			UpdateText();
		}

		void UpdateText()
		{
			timeText.text = _limited ? Utils.ConvertSecToTimeString(_leftSec, false, true) : string.Empty;
		}
	}
}
