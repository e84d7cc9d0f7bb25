/*
 * Ranking category master row, split into player-rank bands within each kind and kind_code. Static
 * helpers search all categories in MasterVO.Instance by their time windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// ランキングのカテゴリ。kind（1:塔など）とkind_codeの対象ごとに、プレイヤーランクの帯で分かれる。
	/// </summary>
	[Serializable]
	public class RankingCategoryMasterVO
	{
		public int code;
		public int kind;
		public int kind_code;
		public int min_rank;
		public int max_rank;		//0なら上限なし
		public string beginning_at_str;
		public string end_at_str;

		public DateTime beginning_at
		{
			// An empty start string leaves the window open at the start.
			get { return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue; }
		}
		public DateTime end_at
		{
			// An empty end string leaves the window open at the end.
			get { return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue; }
		}

		/// <summary>例: "1～50"、上限なしは "51～"</summary>
		public string categoryLabel
		{
			// A max_rank of 0 gives an open band, so min 51 with max 0 is shown as "51～".
			get { return max_rank == 0 ? min_rank + "～" : min_rank + "～" + max_rank; }
		}

		/// <summary>期間が終わったカテゴリのコード</summary>
		public static List<int> OLD_CODES
		{
			// Compares against App.Now at call time, so a category that ends exactly now does not
			// count as old yet.
			get { return MasterVO.Instance.RankingCategoryMasterVOs.Where(a => a.end_at < App.Now).Select(a => a.code).ToList(); }
		}

		/// <summary>
		/// ランクが帯に入るカテゴリ。isOldなら終わったカテゴリのうち最後のもの、でなければ今開催中のもの。なければ null。
		/// </summary>
		public static RankingCategoryMasterVO GetCategoryMaster(int kind, int rank, int kind_code, bool isOld = false)
		{
			DateTime now = App.Now;
			// Bands are inclusive at both ends, and a max_rank of 0 accepts any rank from min_rank
			// up. For example, rank 60 matches a 51–0 band but not 1–50.
			var categories = MasterVO.Instance.RankingCategoryMasterVOs.Where(a =>
				a.kind == kind && a.kind_code == kind_code
				&& a.min_rank <= rank && (a.max_rank == 0 || rank <= a.max_rank));
			if (isOld)
			{
				// Among categories that have ended, the one that ended most recently wins.
				return categories.Where(a => a.end_at < now).OrderByDescending(a => a.end_at).FirstOrDefault();
			}
			// The window is inclusive at both ends. If several categories match, the first one in
			// master order is returned.
			return categories.FirstOrDefault(a => a.beginning_at <= now && now <= a.end_at);
		}
	}
}
