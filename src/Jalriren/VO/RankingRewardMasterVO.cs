/*
 * Describes ranking reward tiers, each covering a rank range with a list of item codes and
 * amounts, and offers a display string for the range.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
    public class RankingRewardMasterVO
    {
        public int kind;
        public int kind_code;
        public int top_rank;
        public int worst_rank;
        public List<RankingRewardItemMasterVO> items;
        public int ranking_category_code;

        /// <summary>
        /// For top_rank 1 and worst_rank 10 this yields "1位〜10位".
        /// </summary>
        public string rank_renge
        {
            get
            {
                return this.top_rank + "位〜" + this.worst_rank + "位";
            }
        }
    }

    public class RankingRewardItemMasterVO
    {
        public int item_code;
        public int amount;
    }
}
