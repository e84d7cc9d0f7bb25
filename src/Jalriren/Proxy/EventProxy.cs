/*
 * Reads event data, event totals, the current lottery and the Valentine vote rankings, and posts
 * lottery choices and votes. Load caches each parsed EventVO in playerVO.events under the
 * requested code. The vote request deducts the spent amount from the local inventory and returns a
 * story code. BuildRankingVOs turns the ranking array into VOs sorted by kind_code.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using LitJson;
using Jalriren.Core;
using System.Linq;

using Jalriren.Util;
using Scenes.Event;

namespace Jalriren.Proxy
{
	public class EventProxy : BaseProxy
	{
		public EventProxy()
		{	
		}

        public void Load(int code, Action<EventVO> callback)
        {
            loader.GetJSON
            (	
                "/api/events/" + code + ".json", 
                null,
                delegate(JsonData json)
                {
                    EventVO vo = new EventVO();

                    BaseProxy.json2vo(vo, json);

                    // Updating an existing key rather than always calling Add avoids the
                    // duplicate-key exception that Dictionary.Add throws, so a repeat Load for the
                    // same code overwrites the cached event.
                    if (App.core.playerVO.events.ContainsKey(code))
                    {
                        App.core.playerVO.events[code] = vo;
                    }
                    else
                    {
                        App.core.playerVO.events.Add(code, vo);
                    }

                    // Unlike the other requests, Load accepts a null callback.
                    if (callback != null)
                    {
                        callback(vo);
                    }
                },
                null,
                null,
                true,
                true,
                true
            );
        }

        public void XmasEventTotalChickenCount(Action<int> callback)
        {
            loader.GetJSON
            (
                "/api/inventories/total_chicken_count.json",
                null,
                delegate (JsonData json)
                {
                    // The count is taken straight from the response's "count" field through
                    // LitJson's explicit int conversion.
                    callback((int)json["count"]);
                },
                null,
                null,
				true,
				true,
				false
			);
        }

        public void LoadLottery(Action<LotteryVO> callback)
        {
            loader.GetJSON
            (
                "/api/lotteries.json",
                null,
                delegate (JsonData json) 
                {
                    LotteryVO lotteryVO = null;

                    // When the response has no "lottery" value, the callback receives null, so
                    // callers must handle the case where there is no lottery.
                    if (json["lottery"] != null)
                    {
                        lotteryVO = new LotteryVO();

                        BaseProxy.json2vo(lotteryVO, json["lottery"]);
                    }

                    callback(lotteryVO);
                },
                null,
                null,
                true,
				true,
				false
			);
        }

        public void DecideLottery(LotteryVO lotteryVO, Action callback)
        {
            JsonData json = new JsonData();

            // The team and three ranked picks are read from the VO; the response body is ignored.
            json["team_kind"] = lotteryVO.team_kind;
            json["first_code"] = lotteryVO.first_code;
            json["second_code"] = lotteryVO.second_code;
            json["third_code"] = lotteryVO.third_code;

            loader.PostJSON
            (
                "/api/lotteries.json",
                json,
				delegate (JsonData jdata)
				{
					callback();
				},
                null,
                false
            );
        }

		public void Valentine2019EventTotalChocoCount(Action<int> callback)
		{
			loader.GetJSON
			(
				"/api/inventories/total_cacao_count.json",
				null,
				delegate (JsonData json)
				{
					callback((int)json["count"]);
				},
				null,
				null,
				true,
				true,
				false
			);
		}

		public void Valentine2019Vote(int shikihime_code, int amount, Action<int> callback)
		{
			JsonData json = new JsonData();

			json["shikihime_code"] = shikihime_code;
			json["amount"] = amount;

			loader.PostJSON
			(
				"/api/vote_rankings/vote_for_valentine.json",
				json,
				delegate (JsonData jdata)
				{
					// The voted amount is taken off the local item whose master code is 48 before
					// the callback, so the UI sees the reduced count.
					App.core.items.Find (a => a.master.code == 48).num -= amount;

					callback((int)jdata["story_code"]);
				},
				null,
				false
			);
		}

		public void Valentine2019VoteStatus(Action<List<VoteRankingVO>> callback)
		{
			Dictionary<string, string> query = new Dictionary<string, string>();
			// The kind filter is sent as the enum's integer value in string form.
			query["kind"] = ((int)VoteRankingVO.KIND.valentine2019).ToString();

			loader.GetJSON
			(
				"/api/vote_rankings/votes.json",
				query,
				delegate (JsonData json)
				{
					callback(BuildRankingVOs(json));
				},
				null,
				null,
				true,
				true,
				false
			);
		}

		public List<VoteRankingVO> BuildRankingVOs(JsonData json)
		{
			List<VoteRankingVO> list = new List<VoteRankingVO>();

			for (int i = 0; i < json.Count; i++)
			{
				VoteRankingVO vo = new VoteRankingVO();
				BaseProxy.json2vo(vo, json[i]);

				list.Add(vo);
			}
			// The result is sorted in ascending kind_code order; OrderBy is stable, so entries
			// with equal codes keep their response order, and an empty array gives an empty list.
			return list.OrderBy(a => a.kind_code).ToList();
		}
	}
}
