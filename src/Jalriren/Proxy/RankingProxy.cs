/*
 * Requests leaderboards and their reward tables from the server and turns the JSON into ranking
 * value objects. LoadRanking passes the response to BuildRankingResultVO. That method builds the
 * player's own entry and every listed entry with BuildRankingVO, stamping each one with the
 * category's kind. LoadRankingRewards passes its response to BuildRankingRewardVOs, and both
 * callbacks are optional.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using LitJson;
using Jalriren.Core;

namespace Jalriren.Proxy
{
	public class RankingProxy : BaseProxy
	{
		public RankingProxy()
		{
		}
		
		public void LoadRanking(RankingCategoryMasterVO categoryMasterVO, int kind_code, int count = 0, Action<RankingResultVO> callback = null)
		{
			var param = new Dictionary<string, string>();
			param["kind"] = categoryMasterVO.kind.ToString ();
			param["kind_code"] = kind_code.ToString();
			// A count of zero or less is left out of the query entirely.
			if (count > 0)
			{
				param["count"] = count.ToString ();
			}
			param["category"] = categoryMasterVO.code.ToString ();
			loader.GetJSON ("/api/rankings.json", param, (JsonData json) => {
				var rankingResult = BuildRankingResultVO (json, categoryMasterVO.kind);
(callback)?.Invoke (rankingResult);
			});
		}
		
		public void LoadRankingRewards(RankingCategoryMasterVO categoryMasterVO, int kind_code, Action<List<RankingRewardMasterVO>> callback = null)
		{	
			var param = new Dictionary<string, string>();
			param["kind"] = categoryMasterVO.kind.ToString ();
			param["kind_code"] = kind_code.ToString();
			param["category"] = categoryMasterVO.code.ToString ();
			
			loader.GetJSON ("/api/rankings/reward.json", param, (JsonData json) => {
				var rankingRewardResult = BuildRankingRewardVOs (json);
(callback)?.Invoke (rankingRewardResult);
			});
		}
		
		public RankingResultVO BuildRankingResultVO(JsonData json, int kind)
		{
			var resultVO = new RankingResultVO ();
			// A null self_ranking value leaves self_ranking null.
			resultVO.self_ranking = (json ["self_ranking"] != null) ? BuildRankingVO (json ["self_ranking"], kind) : null;
			resultVO.count = (int)json ["count"];
			// A null category becomes -1; otherwise it is parsed from its text form, so either a
			// number or a numeric string is accepted.
			if (json ["category"] == null) {
				resultVO.category = -1;
			} else {
				resultVO.category = int.Parse(json ["category"].ToString());
			}
			var rankingDataVOs = json ["rankings"];
			resultVO.rankings = new List<RankingVO> ();
			for (var i = 0; i < rankingDataVOs.Count; i++) {
				var rankingVO = BuildRankingVO (rankingDataVOs [i], kind);
				resultVO.rankings.Add (rankingVO);
			}
			// Null dates map to extremes: a null start becomes DateTime.MaxValue and a null end
			// becomes DateTime.MinValue; when a key is absent, the field keeps its default.
			if (json.Keys.Contains ("beginning_at")) {
				var strBeginning_at = json ["beginning_at"];
				if (strBeginning_at != null) {
					resultVO.beginning_at = DateTime.Parse (strBeginning_at.ToString ());
				} else {
					resultVO.beginning_at = DateTime.MaxValue;
				}
			}
			if (json.Keys.Contains ("end_at")) {
				var strEnd_at = json ["end_at"];
				if (strEnd_at != null) {
					resultVO.end_at = DateTime.Parse (strEnd_at.ToString ());
				} else {
					resultVO.end_at = DateTime.MinValue;
				}
			}
			// Rewards are always an empty list here; this method never fills them.
			resultVO.rewards = new List<RankingRewardMasterVO> ();
			return resultVO;
		}
		
		public RankingVO BuildRankingVO(JsonData json, int kind)
		{
			var vo = new RankingVO ();
			json2vo (vo, json);
			// The kind passed in is set after json2vo, so each entry carries the requested
			// category's kind.
			vo.kind = kind;
			if (json.Keys.Contains ("ranked_at")) {
				var strRanked_at = json ["ranked_at"];
				if (strRanked_at != null) {
					vo.ranked_at = DateTime.Parse (strRanked_at.ToString ());
				} else {
					// A null ranked_at becomes DateTime.MaxValue, matching the null start date
					// handling above.
					vo.ranked_at = DateTime.MaxValue;
				}
			}
			return vo;
		}
		
		public List<RankingRewardMasterVO> BuildRankingRewardVOs(JsonData jsons){
			List<RankingRewardMasterVO> rankingRewardVOs = new List<RankingRewardMasterVO> ();
			
			foreach (JsonData json in jsons) {
				RankingRewardMasterVO rankingRewardVO = new RankingRewardMasterVO ();
				json2vo (rankingRewardVO, json);
				// items is always created, so it is empty rather than null when a reward has no
				// items key.
				rankingRewardVO.items = new List<RankingRewardItemMasterVO>();
				if (json.Keys.Contains ("items")) {
					foreach (JsonData item in json["items"]) {
						RankingRewardItemMasterVO rankingRewardItemMasterVO = new RankingRewardItemMasterVO ();
						json2vo (rankingRewardItemMasterVO, item);
						rankingRewardVO.items.Add(rankingRewardItemMasterVO);
					}
				}
				rankingRewardVOs.Add (rankingRewardVO);
			}
			return rankingRewardVOs;
		}
	}
}
