/*
 * Fetches spirit ranking data as JSON through the inherited loader, turns each array element into
 * a VoteRankingVO with the shared BuildVoteRankingVOs helper, and hands the sorted list to the
 * caller's callback. The used-medal count is read straight from the count field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Scenes.Event;

namespace Jalriren.Proxy
{
	/// <summary>
	/// 霊々ランキング（メダルを贈った数の順位）
	/// </summary>
	public class SpiritRankingProxy : BaseProxy
	{
		public SpiritRankingProxy()
		{
		}

		/// <summary>
		/// 全体の順位。1 位が先頭になるよう rank の順に並べる。
		/// </summary>
		public void GetRanking(Action<List<VoteRankingVO>> callback)
		{
			loader.GetJSON("/api/spirit_rankings.json", null, (JsonData json) => {
				// Ties on rank are broken by kind_code, so entries that share a rank always come
				// out in the same order.
				callback(BuildVoteRankingVOs(json).OrderBy(a => a.rank).ThenBy(a => a.kind_code).ToList());
			});
		}

		/// <summary>
		/// 自分が贈った数。kind_code の順に並べる。
		/// </summary>
		public void GetMyVote(Action<List<VoteRankingVO>> callback)
		{
			loader.GetJSON("/api/spirit_rankings/my_votes.json", null, (JsonData json) => {
				callback(BuildVoteRankingVOs(json).OrderBy(a => a.kind_code).ToList());
			});
		}

		/// <summary>
		/// 自分がこれまでに使ったメダルの数
		/// </summary>
		public void GetUsedMedalNum(Action<int> callback)
		{
			loader.GetJSON("/api/spirit_rankings/used_medal_count.json", null, (JsonData json) => {
				callback((int)json["count"]);
			});
		}

		private List<VoteRankingVO> BuildVoteRankingVOs(JsonData json)
		{
			var list = new List<VoteRankingVO>();
			for (int i = 0; i < json.Count; i++)
			{
				var vo = new VoteRankingVO();
				json2vo(vo, json[i]);
				list.Add(vo);
			}
			return list;
		}
	}
}
