/*
 * Progress toward count-based gacha gifts: reward tiers, current count and received tier.
 */
using Jalriren.Core;
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// ガチャで提供される贈り物
	/// </summary>
	public class GachaPresentVO
	{
		public List<GachaPresentItemVO> rewardItemVOs; //3件		
		public int current_summon_count;	//現在の<=1>回数
		public string period_time;	//有効期限（分）
		public int receive_item_num; //受け取った贈り物(1~3) 1>2>3の順番
		public bool mail_flg; //送ったらtrue

		/// <summary>
		/// 次に提供されるターゲット数
		/// </summary>
		public int remainingTargetCount{
			get {
				// Returns the gap to the first unreached tier in list order: counts 10, 30, 50
				// with 12 done give 18; 0 once all are reached.
				for (int i = 0; i < rewardItemVOs.Count; i++) {
					int result = rewardItemVOs [i].require_count - current_summon_count;
					if (result > 0) {
						return result;
					}
				}
				return 0;
			}
		}

		public GachaPresentItemVO receive_presentVO {
			get {
				// receive_item_num is 1-based; values outside 1 to 3 give null.
				return  receive_item_num > 0 && receive_item_num <= 3 ? rewardItemVOs[receive_item_num-1] : null;
			}
		}

	}
}
