/*
 * Tracks one unit's action gauge from the server's timing. The constructor and UpdateATBTimer
 * rebase the elapsed time on atb_total_msec minus until_next_turn, and UpdateATB adds each frame's
 * time in milliseconds. UpdateValues turns that elapsed time into a 0–1 ratio and into seconds,
 * clamped at the total.
 */
using UnityEngine;
using Jalriren.VO;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// ユニットの行動ゲージ（ATB）。サーバーから来た次の行動までの時間を起点に、毎フレーム進める。
	/// </summary>
	public class BattleATB
	{
		private UnitVO _unitVO;

		// 今のターンで経過した時間（ミリ秒）
		private float _elapsedMsec;

		/// <summary>
		/// 進み具合（0～1）
		/// </summary>
		public float nowPer { get; private set; }

		/// <summary>
		/// 経過時間（秒）
		/// </summary>
		public float nowSec { get; private set; }

		public BattleATB(UnitVO a_unitVO)
		{
			_unitVO = a_unitVO;
			UpdateATBTimer();
		}

		/// <summary>
		/// 同期した until_next_turn と atb_total_msec から経過時間を取り直す
		/// </summary>
		public void UpdateATBTimer()
		{
			// For example, a total of 3000 with 1200 left gives 1800 elapsed, which is a ratio of
			// 0.6. A remaining time larger than the total clamps to 0.
			_elapsedMsec = Mathf.Max(0, _unitVO.atb_total_msec - _unitVO.until_next_turn);
			UpdateValues();
		}

		/// <summary>
		/// 毎フレーム呼ぶ。ゲージは満タンで止まり、次の同期を待つ。
		/// </summary>
		public void UpdateATB()
		{
			_elapsedMsec += Time.deltaTime * 1000f;
			UpdateValues();
		}

		private void UpdateValues()
		{
			int totalMsec = _unitVO.atb_total_msec;
			// A total of zero or less shows an empty gauge instead of dividing by zero.
			if (totalMsec <= 0)
			{
				nowPer = 0f;
				nowSec = 0f;
				return;
			}
			_elapsedMsec = Mathf.Min(_elapsedMsec, totalMsec);
			nowPer = _elapsedMsec / totalMsec;
			nowSec = _elapsedMsec / 1000f;
		}
	}
}
