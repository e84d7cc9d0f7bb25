/*
 * Player's state for one gacha, with its master fetched from MasterVO by gacha_code and cached.
 */
using System;
using Jalriren.Core;

namespace Jalriren.VO
{
	public class GachaVO
	{	

		public int gacha_code;
		public int count;
		public int step_count;
		public int free_count;
		public DateTime last_free_at;
		public int stopper_step_count;
		public int stopper_repeat_count;

		// マスター情報
		private GachaMasterVO _master;

		/// <summary>
		/// 次のガチャまでの時間
		/// </summary>
		public TimeSpan remainingTime {
			get {
				var total = App.Now - last_free_at;
				// Counts down 600 seconds from last_free_at in whole seconds: 125.7 s elapsed
				// leaves 475 s; below zero gives TimeSpan.Zero.
				var tmpRes = TimeSpan.FromSeconds (GachaMasterVO.FREE_GACHA_INTERVAL * 60 - Math.Floor (total.TotalSeconds));
				return  tmpRes.TotalSeconds > 0 ? tmpRes:TimeSpan.Zero;
			}
		}

		/// <summary>
		/// マスター情報
		/// </summary>
		public GachaMasterVO master {
			get {
				return _master ?? (_master=MasterVO.Instance.GachaMasterDic[gacha_code]);
			}
		}


		/// <summary>
		/// ガチャが引けるかどうか
		/// </summary>
		public bool isOpen {
			get {

				// 回数上限
				if (master.max_count != 0 && count >= master.max_count) {
					return false;
				}

				// ステップ上限
				if (master.stepable && step_count > master.max_step_count) {
					return false;
				}

				return true;
			}
		}
		
	}
}
