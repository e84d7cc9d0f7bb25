/*
 * Carries one ranking result: count, the self entry, listed entries, reward tiers, period and
 * category.
 */
using Jalriren.Core;
using System;
using System.Collections.Generic;

namespace Jalriren.VO
{
    public class RankingResultVO
    {
		public int count;
		public RankingVO self_ranking;
		public List<RankingVO> rankings;
		public List<RankingRewardMasterVO> rewards;
		public DateTime beginning_at;
		public DateTime end_at;
		public int category;
    }
}
