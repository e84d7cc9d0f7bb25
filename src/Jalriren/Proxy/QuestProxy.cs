/*
 * Fetches quest lists and reports quest completion to the server, building QuestVO objects through
 * BuildQuestVOs and BuildQuestVO. Complete and CompleteAll credit rewards locally with
 * AddQuestRewards from the quests' master data. They then copy the rank experience fields from the
 * response into the shared App.core.playerVO, and report a rank-up by comparing the returned rank
 * with the stored rank.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;
using UnityEngine;
using System.Linq;
using Jalriren.SceneController;

namespace Jalriren.Proxy
{
	public class QuestProxy : BaseProxy
	{
		public QuestProxy()
		{
		}
		
		public void Load(Action<List<QuestVO>> callback)
		{
			loader.GetJSON ("/api/quests.json", null, (JsonData json) => {
				callback(BuildQuestVOs(json));
			});
		}
		
		public void Complete(QuestVO questVO, Action<bool> callback)
		{
			// Rewards come from questVO.master, not from the response; the response only supplies
			// rank experience and the next challenge quest.
			loader.PostJSON ("/api/quests/" + questVO.id + "/complete.json", null, (JsonData json) => {
				var rewardArr = new List<QuestMasterVO> ();
				rewardArr.Add(questVO.master);
				AddQuestRewards(rewardArr);
				
				App.core.playerVO.rank_exp = (int)json ["rank_exp"];
				App.core.playerVO.current_rank_exp = (int)json ["current_rank_exp"];
				App.core.playerVO.next_rank_up_exp = (int)json ["next_rank_up_exp"];
				// The next challenge quest is replaced only when the key exists and is non-null,
				// so a missing or null value keeps the previous one.
				if (json.Keys.Contains ("next_challenge_quest") && json ["next_challenge_quest"] != null) {
					App.core.playerVO.next_challenge_quest = BuildQuestVO (json ["next_challenge_quest"]);
				}
				// Rank is not assigned here, so a stored rank of 4 and a returned 5 give true.
				var rankUp = (int)json ["rank"] != App.core.playerVO.rank;

				if (callback != null) {
				    callback (rankUp);
				}
			});
		}
		
		public void CompleteAll(int category, Action<List<QuestMasterVO>, bool> callback)
		{
			var param = new JsonData ();
			param ["category"] = category;
			loader.PostJSON ("/api/quests/complete_all.json", param, (JsonData json) => {
				var quest_codes = json ["quest_codes"];
				var codeList = new List<QuestMasterVO>();
				for(var i = 0; i < quest_codes.Count; i++){
					// Each returned code indexes App.core.questMasters, so the callback gets the
					// completed quests' masters in response order.
					codeList. Add(App.core.questMasters[(int)quest_codes[i]]);
				}
				AddQuestRewards(codeList);
				
				App.core.playerVO.rank_exp = (int)json ["rank_exp"];
				App.core.playerVO.current_rank_exp = (int)json ["current_rank_exp"];
				App.core.playerVO.next_rank_up_exp = (int)json ["next_rank_up_exp"];
				if (json.Keys.Contains ("next_challenge_quest") && json ["next_challenge_quest"] != null) {
					App.core.playerVO.next_challenge_quest = BuildQuestVO (json ["next_challenge_quest"]);
				}
				var rankUp = (int)json ["rank"] != App.core.playerVO.rank;

				if (callback != null) {
				    callback (codeList, rankUp);
				}
			});
		}
		
		/// <summary>
		/// Looks up each reward item's kind in itemMasters: kinds 6, 3 and 4 add to money, point
		/// and ap, kind 5 adds nothing, and any other kind becomes an ItemVO sent to the inventory
		/// in a single batch.
		/// </summary>
		public void AddQuestRewards(List<QuestMasterVO> questVOs)
		{
			var itemList = new List<ItemVO> ();

			foreach (var questVO in questVOs) {
				var amount = questVO.reward_item_amount;
				var itemKind = Jalriren.Core.App.core.itemMasters.FirstOrDefault<KeyValuePair<int, ItemMasterVO>>(item=>item.Value.code == questVO.reward_item_code).Value.kind;
				switch(itemKind){
				case 6:
					Jalriren.Core.App.core.playerVO.money += amount;
					break;
				case 3:
					Jalriren.Core.App.core.playerVO.point += amount;
					break;
				case 4:
					Jalriren.Core.App.core.playerVO.ap += amount;
					// AP is capped at max_ap: with ap 95, a reward of 10 and a max of 100, ap ends
					// at 100.
					if(Jalriren.Core.App.core.playerVO.ap > Jalriren.Core.App.core.gameInfoVO.max_ap){
						Jalriren.Core.App.core.playerVO.ap = Jalriren.Core.App.core.gameInfoVO.max_ap;
					}
					break;
				case 5:
					break;
				default:
				    var item = new ItemVO();
                    item.item_code = questVO.reward_item_code;
                    item.num = questVO.reward_item_amount;
                    itemList.Add(item);
					break;
				}

			}
			App.proxy.inventoryProxy.AddItemVOs (itemList);
		}
		
		public void LoadCurrentQuests (Action<List<QuestVO>> callback)
		{
			// The modal stays up until the response arrives and is hidden before the callback
			// runs.
			var loading = WindowModal.Build ();
			loading.transform.SetParent (WindowManager.instance.transform, false);
			loading.Show ();
			loader.GetJSON ("/api/quests/current.json", null, (JsonData json) => {
				var quests = BuildQuestVOs(json ["quests"]);
				loading.Hide ();
				callback (quests);
			});
		}
		
		/// <summary>
		/// Builds one QuestVO per array element in order; an empty array gives an empty list.
		/// </summary>
		public List<QuestVO> BuildQuestVOs(JsonData json){
			var results = new List<QuestVO>();
			for (var i = 0; i < json.Count; i++) {
				var vo = BuildQuestVO(json[i]);
				results.Add(vo);
			}
			return results;
		}
		
		public QuestVO BuildQuestVO(JsonData json){
			var vo = new QuestVO ();
			json2vo (vo, json);
			return vo;
		}
	}
}
