/*
 * Sends battle requests to the server through the inherited loader and folds each JSON reply into
 * the shared App.core state: stamina (ap), items, money, areas, the current battle and the current
 * matching. The battle-start calls (EnemyPopSolo, EnemyPop, EnterSpeedRun, Hunt) each build a
 * reward, then pass the reply's "battle" object to ParseBattleStart, then attach the reward to the
 * resulting battle. ParseBattleStart sets App.core.currentBattleVO and invokes the caller's
 * callback. It builds enemies from master data and builds parties from both the local selection
 * and the server's other_parties list. Finish applies the result to player state and clears the
 * current matching.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Jalriren.Core;
using Jalriren.Util;
using System.Linq;

namespace Jalriren.Proxy
{
	public class BattleProxy : BaseProxy
	{
		const int RAID_BATTLE_UNIT_LIMIT = 3;//レイドバトルに非実装時同行できるユニットの上限
		const int FINISH_RESPONSE_SUCCESSED = 1;
		const int FINISH_RESPONSE_FAILED = 0;
		
		public BattleProxy() { }

		/// <summary>
		/// Parses the surrender reply as a battle result, subtracts its ap from the player and
		/// takes the required item count off the matching held item. Unlike Finish, the result is
		/// not stored on the current battle and no reward is credited.
		/// </summary>
		public virtual void Surrender(System.Action callback = null)
		{
			loader.PostJSON("/api/battles/surrender.json", null, (json) => {
				var battleResultVO = BuildBattleResultVO(json);
				App.core.playerVO.ap -= battleResultVO.ap;
				// Only the first held item with the required code is decremented; if the player
				// holds none, nothing is deducted.
				if (App.core.items.Exists(a => a.item_code == battleResultVO.required_item_code))
					App.core.items.First(a => a.item_code == battleResultVO.required_item_code).num -= battleResultVO.required_item_num;
                if(callback != null) {
					callback();
				}
			});
		}

        /// <summary>
        /// Spends speed tickets on an area without a battle. The reply's ap is charged and the
        /// single battle_reward is credited as money, capped by CheckLimitOver, and as inventory
        /// items. The callback receives a one-element list holding that reward; it is called
        /// without a null check, so it must be supplied.
        /// </summary>
        public void UseSpeedTicket(List<int> partyIndexes, int areaCode, int useNum, System.Action<List<Jalriren.VO.BattleRewardVO>> callback)
        {
            JsonData data = new JsonData();
            data["party_indexes"] = partyIndexes.ToJsonData();
            data["area_code"] = areaCode;
            data["num"] = useNum;
            loader.PostJSON("/api/battles/use_speed_ticket.json", data, (json) => {
                int ap = (int)json["ap"];
                JsonData battleRewradJson = json["battle_reward"];
                App.core.playerVO.ap -= ap;

                var battleRewards = new List<Jalriren.VO.BattleRewardVO>();
                var battleReward = BuildBattleRewardVO(battleRewradJson);
                App.core.playerVO.money += battleReward.money;
                App.core.playerVO.CheckLimitOver();
                App.proxy.inventoryProxy.AddItemVOs(battleReward.battleRewardItemVOs.Select(a => a.itemVO).ToList());
                battleRewards.Add(battleReward);
                callback(battleRewards);
            });
        }

        public void EnemyPopSolo(int areaCode, bool easyModeFlg, System.Action<int> callback, Jalriren.Core.AppLoader.ErrorCallback errorCallback = null)
		{
			JsonData data = new JsonData();
			data["code"] = areaCode;
			// The flag is added only when true, so the key is absent from the body otherwise.
			if(easyModeFlg) data["easy_mode_flg"] = true;
			loader.PostJSON("/api/battles/enemy_pop_solo.json", data, (json) => {
				// The reward is parsed first but attached only after ParseBattleStart, because
				// that call installs the new App.core.currentBattleVO. The caller's callback
				// therefore runs before the reward is set.
				var battle_reward = BuildBattleRewardVO(json["reward"]);
				ParseBattleStart(json["battle"], callback);
				App.core.currentBattleVO.battleResultVO.reward = battle_reward;
			}, errorCallback);
		}

		public void EnemyPop(int raid_code, int member_num, System.Action<int> callback, Jalriren.Core.AppLoader.ErrorCallback errorCallback)
		{
			// The current matching's channel is closed without a null check, so
			// App.core.currentMatchingVO must be set before calling.
			App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
			JsonData data = new JsonData();
			data["code"] = raid_code;
			data["member_num"] = member_num;
			loader.PostJSON("/api/battles/enemy_pop.json", data, (json) => {
				var battle_reward = BuildBattleRewardVO(json["reward"]);
				// isRaid true makes ParseBattleStart build one merged party from all selected
				// parties instead of one party per selection.
				ParseBattleStart(json["battle"], callback, false, true);
				App.core.currentBattleVO.battleResultVO.reward = battle_reward;
			}, errorCallback, false, null, true, true, true);
		}

		public void MatchJoin(System.Action callback)
		{
			// Unlike EnemyPop, the channel is closed only when a matching exists.
			if(App.core.currentMatchingVO != null)
			{
				App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);				
			}
			loader.PostJSON("/api/battles/match_join.json", null, (json) => {
				// No battle is parsed here, so the reward is attached to whatever
				// App.core.currentBattleVO already holds.
				var battle_reward = BuildBattleRewardVO(json["reward"]);
				App.core.currentBattleVO.battleResultVO.reward = battle_reward;
				if(callback != null) callback();
			}, null, false, null, false, true, false);
		}

		public void EnterSpeedRun(int code, int[] partyIndexes, System.Action<int> callback)
		{
			JsonData data = new JsonData();
			data["code"] = code;
			data["party_indexes"] = partyIndexes.ToJsonData();
			// The speed-run code is sent both in the URL path and in the body.
			loader.PostJSON("/api/speed_runs/"+code+"/enter.json", data, (json) => {
				var battle_reward = BuildBattleRewardVO(json["reward"]);
				ParseBattleStart(json["battle"], callback);
				App.core.currentBattleVO.battleResultVO.reward = battle_reward;
			}, null, false, null, true, true, true);

		}

		public void Hunt(int[] partyIndexes, int huntingCode, System.Action<int> callback)
		{
			JsonData data = new JsonData();
			data["party_indexes"] = partyIndexes.ToJsonData();
			data["hunting_code"] = huntingCode;
			loader.PostJSON("/api/huntings/hunt.json", data, (json) => {
				var battle_reward = BuildBattleRewardVO(json["reward"]);
				ParseBattleStart(json["battle"], callback);
				App.core.currentBattleVO.battleResultVO.reward = battle_reward;
                // Records the group of the hunt just started, looked up in the hunting master data
                // by huntingCode.
                App.core.lastBattledHuntingGroupCode = VO.MasterVO.Instance.HuntingMasterDic[huntingCode].group_code;
            }, null, false, null, true, true, true);
		}

		/// <summary>
		/// json is the wrapper holding "battle", "mode", "other_parties", "raid_flag" and
		/// optionally "matching". The callback gets the mode on success, and -1 when "battle" is
		/// missing or the mode is unknown. Modes 3 and 10 return without calling it at all. restart
		/// is passed on to AddOtherBattleParties as its battleJoin flag.
		/// </summary>
		public void ParseBattleStart(JsonData json, System.Action<int> callback = null, bool restart = false, bool isRaid = false)
		{
			if(!json.Keys.Contains("battle"))
			{
				if(callback != null) callback(-1);
				return;
			}

			int mode = (int)json["mode"];
			if(mode == 0 || mode == 1)
			{
				var vo = BuildBattleVO(json["battle"]);
				vo.mode = mode;
                // The enemy list and group codes are reset, then rebuilt from master data group by
                // group in reply order, so group i's enemies get indexes in the i*10 range.
                vo.enemy_unitVOs = new List<Jalriren.VO.EnemyUnitVO>();
				vo.iEnemyGroupCodes.Clear();
				for(int i = 0; i < json["battle"]["enemy_group_codes"].Count; i++)
				{
					int code = (int)json["battle"]["enemy_group_codes"][i];
                    List<Jalriren.VO.EnemyUnitVO> eVOs = BuildEnemyUnitVOsForBattle(code, i);
                    vo.enemy_unitVOs.AddRange(eVOs);
                    vo.iEnemyGroupCodes.Add(code);
				}
				
				// The local player owns the battle when its id equals owner_id; only the owner
				// changes other players' join flags in AddOtherBattleParties.
				bool owner = vo.owner_id == App.core.playerVO.id;

				if(isRaid) AddSelfBattlePartiesInRaid(vo);
				else AddSelfBattlePartiesInSolo(vo);

				AddOtherBattleParties(vo, json["other_parties"], owner, restart);
				vo.UpdateBattleUnits();
                vo.battleType = VO.BattleVO.BattleType.RAID;
				App.core.currentBattleVO = vo;
				// A RaidBattle is created once: an existing one is kept, and a new one is made
				// only when raid_flag is true.
				if (App.core.currentRaidBattle == null && (bool)json["raid_flag"]){
					App.core.currentRaidBattle = new Jalriren.Battle.RaidBattle();
				}
			}
			else if(mode == 3 || mode == 10)//3:討伐, 10:スピードラン
            {
                Debug.LogError("BattleProxy: restartの実装は消したよ！");
                return;
            }
			else
			{
				Debug.unityLogger.LogError("BattleProxy","ParseBattleStart: unknown mode:" + mode);
				if(callback != null) callback(-1);
				return;
			}

			// An existing matching is never overwritten; one is taken from the reply only when
			// none is current and "matching" is present and non-null.
			if(App.core.currentMatchingVO == null && json.Keys.Contains("matching") && json["matching"] != null)
			{
				var vo = BuildMatchingVO(json["matching"]);
				App.core.currentMatchingVO = vo;
			}

			if(callback != null) callback(mode);
		}

		/// <summary>
		/// Adds one party per selected party, numbered from 1 in selection order; three selected
		/// parties get party_index 1, 2 and 3.
		/// </summary>
		protected void AddSelfBattlePartiesInSolo(VO.BattleVO vo)
		{
            int partyIndex = 1;//激突時は全パーティ出す
            foreach (var party in App.core.selectedPartyVOs)
			{
				var battleParty = new VO.BattlePartyVO();
				battleParty.player_name = App.core.playerVO.name;
				battleParty.player_id = App.core.playerVO.id;
                battleParty.party_index = partyIndex;
				party.unitVOs.ForEach( a => battleParty.unitVOs.Add(a));//3匹以上必要（ただし討伐だと1匹まで）
                battleParty.changeParty = 2;
                battleParty.SortPartyUnitIndexAscending();
				vo.battle_partyVOs.Add(battleParty);
                partyIndex++;
            }
		}

		//レイドはパーティを三つまでにする
		protected void AddSelfBattlePartiesInRaid(VO.BattleVO vo)
		{
			// Builds a single party for the local player from the units of all selected parties,
			// flattened in party order. Units with battle_index 0 are skipped. The first unit with
			// party_unit_index above 3 ends the loop for every remaining unit, including later
			// parties' units, so the flattened order matters.
			VO.BattlePartyVO battleParty = new VO.BattlePartyVO();
			battleParty.player_name = App.core.playerVO.name;
			battleParty.player_id = App.core.playerVO.id;
            battleParty.player_rank = App.core.playerVO.rank;
            battleParty.favorite_appearance_code = App.core.playerVO.favorite_appearance_code;
            battleParty.bBattleJoinParty = true;
            var uivo = App.core.selectedPartyVOs.SelectMany(a => a.unitVOs);//編成した全パーティの中のユニット
            foreach (var unitVO in uivo)
			{
                if (unitVO.battle_index == 0) continue;//行動不能
                if (unitVO.party_unit_index > 3) break;//３つ以上は、ソート済みなので必要ない
                // Each kept unit's action_inquiry is cleared and every active ability's left_msec
                // is reset to 0, on the same unit objects the selected parties hold.
                unitVO.action_inquiry = false;
				if(unitVO.active_abilities != null) {
                    unitVO.active_abilities.ForEach(active_ability => {
                        active_ability.left_msec = 0;
                    });
                }
                battleParty.unitVOs.Add(unitVO);
			}
            battleParty.SortPartyUnitIndexAscending();
            vo.battle_partyVOs.Add(battleParty);
        }
		
		// パーティの出撃予定状況を更新
		private void AddOtherBattleParties(VO.BattleVO vo, JsonData partyJsons, bool owner, bool battleJoin)
		{
			// For each other_parties entry whose player already has a party, only the join flag
			// changes, and only if the local player owns the battle and the party is not their
			// own. An unseen player gets a new party mapped from the JSON, with in_out_status 0
			// and units built or updated through unitProxy. Example: an owner with battleJoin
			// false whose reply lists the owner and one ally ends with the ally marked false and
			// the owner's own raid party still true.
			for(int i = 0; i < partyJsons.Count; i++)
			{
				var partyJson = partyJsons[i];
				var player_id = (int)partyJson["player_id"];
				var battleParty = vo.GetBattlePartyVO(player_id);

				if (battleParty != null)
				{
					if (owner && battleParty.player_id != App.core.playerVO.id)
					{
						battleParty.bBattleJoinParty = battleJoin;
					}
				}
				else
				{
					battleParty = new VO.BattlePartyVO{ 
						player_id = player_id,
						in_out_status = 0
					};
                    if (owner)
                    {
                        battleParty.bBattleJoinParty = battleJoin;
                    }
                    json2vo(battleParty, partyJson);
					var unitsJson = partyJson["units"];
					for(int j = 0; j < unitsJson.Count; j++)
					{
						var unitJson = unitsJson[j];
						var unitVO = App.proxy.unitProxy.BuildOrUpdateUnitVO(unitJson);
						battleParty.unitVOs.Add(unitVO);
					}
					vo.battle_partyVOs.Add(battleParty);
				}
			}

			vo.UpdateBattleUnits();
		}

		public void BattleMode(System.Action<int> callback)
		{
			loader.GetJSON("/api/battles/battle_mode", null, (json) => {
				int mode = (int)json["mode"];
				// The callback is called without a null check and receives the raw mode number.
				callback(mode);
			});
		}


		public void Finish(System.Action callback)
		{
			// The matching is cleared before the request, and any request error sends the player
			// back to the title through fayeProxy.
			App.core.currentMatchingVO = null;
			loader.PostJSON("/api/battles/finish.json", null, (json) => {
				var vo = BuildBattleResultVO(json);
                // Replacing the stored result supersedes the reward attached at battle start;
                // vo.reward is what gets credited below.
                App.core.currentBattleVO.battleResultVO = vo;
				App.core.playerVO.ap -= vo.ap;
				if(App.core.items.Exists(a => a.item_code == vo.required_item_code))
					App.core.items.First(a => a.item_code == vo.required_item_code).num -= vo.required_item_num;

				if (vo.reward != null)
				{
					App.core.playerVO.money += vo.reward.money;
					App.core.playerVO.CheckLimitOver();
					App.proxy.inventoryProxy.AddItemVOs(vo.reward.battleRewardItemVOs.Select(a => a.itemVO).ToList());
				}

				// If the player already has this area, SetMissionFinishedNow gets the new and
				// stored area, and the stored one is replaced only on a win. If the area is new,
				// it is added only on a win and paired with null. A lost first attempt leaves
				// playerVO.areas unchanged.
				if (vo.areaVO != null)
				{
					var target_area_flag = false;
					for (int i = 0; i < App.core.playerVO.areas.Count; i++)
					{
						if (App.core.playerVO.areas[i].area_code == vo.areaVO.area_code)
						{
							App.core.currentBattleVO.battleResultVO.areaVO.SetMissionFinishedNow(vo.areaVO, App.core.playerVO.areas[i]);
							target_area_flag = true;
							if (vo.won)
							{
								App.core.playerVO.areas[i] = vo.areaVO; 
							}
							break;
						}
					}
					if (!target_area_flag)
					{
						if (vo.won)
						{

							App.core.playerVO.areas.Add(vo.areaVO);
						}
						//ソロ遭遇戦

						App.core.currentBattleVO.battleResultVO.areaVO.SetMissionFinishedNow(vo.areaVO, null);
					}
				}
                // The current area is updated last, just before the callback.
                App.core.playerVO.current_area_code = (int)json ["current_area_code"];
				callback();
			}, (error) => {
				App.proxy.fayeProxy.ReturnToTitle();
			}, false, null, true, false, false);
		}


		VO.BattleVO BuildBattleVO(JsonData json)
		{
			var vo = new VO.BattleVO();
			json2vo(vo, json);
			return vo;
		}

		/// <summary>
		/// Each enemy's battle_index is its 1-based position in the group plus ten times the
		/// group's position in the reply. The third enemy of group index 1 gets 3 + 1 * 10 = 13.
		/// The counter sits in the deferred Select, so the numbering holds because ToList
		/// enumerates it exactly once.
		/// </summary>
		List<VO.EnemyUnitVO> BuildEnemyUnitVOsForBattle(int enemyGroupCode, int index)
		{
            var groupVO = App.core.enemyGroupMasterVOs[enemyGroupCode];
            var unitIndex = 1;
            var list = groupVO.enemy_unit_codes.Select(
                enemyUnitCode =>
                {
                    var masterVO = App.core.enemyUnitMasterDic[enemyUnitCode];
                    var enemyUnitVO = masterVO.BuildEnemyUnitVO();
                    enemyUnitVO.battle_index = unitIndex + index * 10;
                    unitIndex++;
                    return enemyUnitVO;
                });
            return list.ToList();
		}

		/// <summary>
		/// Maps the reply's "enemy_units" array to enemy VOs in order through BuildEnemyUnitVO.
		/// </summary>
		List<VO.EnemyUnitVO> BuildEnemyUnitVOs(JsonData json)
		{
			var list  = new List<VO.EnemyUnitVO>();
			for(int i = 0; i < json["enemy_units"].Count; i++)
			{
				var vo = BuildEnemyUnitVO(json["enemy_units"][i]);
				list.Add(vo);
			}
			return list;
		}

		public VO.EnemyUnitVO BuildEnemyUnitVO(JsonData json)
		{
			// A null node yields null; otherwise the fields are mapped first, and SetEffects runs
			// on the filled VO.
			if(json == null) return null;

			var vo = new VO.EnemyUnitVO();
			json2vo(vo, json);
            vo.SetEffects();
            return vo;
		}

	}
}
