/*
 * Turns one battle push message, already parsed into LitJson data, into battle model objects and
 * hands them to the current battle. The constructor does the whole job at once. It reads the
 * payload under "data", an optional "time" stamp and the "info_type" key. It then branches first
 * on the channel name and then on info_type. The Create helpers fill plain fields through
 * BaseProxy.json2vo and build nested lists by hand, with CreateUnit as the shared leaf most of
 * them reach, so every unit built from one message carries that message's time. State is read from
 * App.core.currentBattle and App.core.currentRaidBattle; the handler keeps none of its own.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Battle.BattleInfo;
using Jalriren.Battle;
using Jalriren.Core;
using Jalriren.Util;

namespace Jalriren.Proxy.Faye
{
	/// <summary>
	/// Has no fields; each instance exists only to run one dispatch from its constructor, so
	/// creating one is the same as handling one message.
	/// </summary>
	public class BattleEventHandler
	{
		//バトル用チャンネル名
		public const string BATTLE_PLAYER_CHANNEL_EVENT = "playerBattleCh";
		/// <summary>
		/// eventName must equal one of these two values; any other name falls to the outer default
		/// branch and only logs an error.
		/// </summary>
		public const string BATTLE_CHANNEL_EVENT = "battleCh";
		
		public BattleEventHandler(string eventName, JsonData json)
		{
			HandleBattleEvent(eventName, json);
		}
		
		/// <summary>
		/// Returns without touching the battle when data or info_type is missing, or when no battle
		/// is current; these checks come before the raid timestamp update, so such a message does
		/// not count as received.
		/// </summary>
		private void HandleBattleEvent(string eventName, JsonData json)
		{
			JsonData data;
			// Stays 0 when there is no time key or its value is neither double, int nor string;
			// that 0 is then stamped onto every unit built below.
			double unixTime = 0;
			if (json.Keys.Contains("data")) {
				data = json ["data"];
			} else {
				Utils.Log ("not contain data.");
				return;
			}

			// The time may arrive as a JSON double, an integer or a numeric string; for example
			// the string "12.5" becomes 12.5 through double.Parse.
			if (json.Keys.Contains("time")) {
				if (json ["time"].IsDouble) {
					unixTime = ((double)json ["time"]);
				} else if (json ["time"].IsInt) {
					unixTime = ((int)json ["time"]);
				} else if (json ["time"].IsString) {
					unixTime = double.Parse(json ["time"].ToString());
				}
			}
			string infoType;
			if (data.Keys.Contains("info_type")) {
				// The string cast requires info_type to hold a JSON string.
				infoType = (string)data ["info_type"];
			} else {
				Utils.Log ("not contain info_type.");
				return;
			}
			
			// バトルデータ取得
			BaseBattle battle = App.core.currentBattle;
			if (battle == null) {
				Utils.LogError("App.core.currentBattle is null.");
				return;
			}
			
			// レイド用バトルデータ取得
			RaidBattle raidBattle = App.core.currentRaidBattle;
			// Runs before the channel switch, so any message that passes the checks above
			// refreshes the raid's last-received time, including ones the switch below drops or
			// logs as unknown.
			if (raidBattle != null) {
				// 最終イベント受信時刻を更新
				raidBattle.UpdateNoResTime();
			}

			switch (eventName)
			{
				case BATTLE_PLAYER_CHANNEL_EVENT:
					switch (infoType)
					{
						case "sync_all":
							Utils.Log("info_type: sync_all");
							// info is an array of player entries; each becomes a PlayerDetail with
							// its nested units, and SyncAll gets them in the array's order.
							List<PlayerDetail> list = new List<PlayerDetail>();
							
							for (int i = 0; i < data["info"].Count; i++)
							{
								PlayerDetail playerDetail = CreatePlayerDetail(data["info"][i], unixTime);
								list.Add(playerDetail);
							}
							
							battle.SyncAll(list);
							
							break;
						case "sync_unit":
							Utils.Log("info_type: sync_unit");
							
							// Here info is a single unit object, not an array.
							Unit unit = CreateUnit(data["info"], unixTime);
							unit.unixTime = unixTime;
							battle.SyncUnit(unit);
							
							break;
						case "failed":
							Utils.Log("PlayerCh received failed");
							
							// 戦闘力などをアップデート
							Unit failedUnit = CreateUnit(data["info"]["actor"], unixTime);
							battle.SyncUnit(failedUnit);
							
							break;
						case "next_auto_target":
							Utils.Log("PlayerCh received next_auto_target");
							
							NextAutoTargetInfo info = new NextAutoTargetInfo();
							// json2vo fills NextAutoTargetInfo's fields directly from info; no
							// nested objects are built for it here.
							BaseProxy.json2vo(info, data["info"]);
							battle.NextAutoTarget(info);
							
							break;
						case "battle_finished":
							Utils.Log("PlayerCh received battle_finished");
							
							battle.BattleFinished();
							break;
						case "lot_command":
							Utils.Log("PlayerCh recieved lot_command");
							
							battle.LotCommand(data["info"]);
							
							break;
						case "sally_accept":
							// Accept cases pass null, while reject cases pass the whole data
							// object, info_type included, rather than data["info"].
							battle.SortieCmdResponse(true, null);
							break;
						case "sally_reject":
							battle.SortieCmdResponse(false, data);
							break;
						case "wait_accept":
							battle.WaitCmdResponse(true, null);
							break;
						case "wait_reject":
							battle.WaitCmdResponse(false, data);
							break;
						case "player_ids":
							Utils.Log("BattleCh player_ids");
							
							List<int> playerIds = new List<int>();
							for (int i = 0; i < data["info"].Count; i++)
							{
								playerIds.Add((int)data["info"][i]);
							}
							
							break;
						case "mode":
							Utils.Log("BattleCh mode");
							
							// info must be an object whose mode entry is a JSON integer.
							int mode = (int)data["info"]["mode"];
							battle.ModePsoss(mode);
							
							break;
						default:
							Utils.LogError("BATTLE_PLAYER_CHANNEL_EVENT, not implemented: " + infoType);
							break;
					}
					break;
				case BATTLE_CHANNEL_EVENT:
					// 出撃要請チャンネル購読中は受信しない
					if (raidBattle != null && !raidBattle.isBattleJoined)
					{
						// Breaking here skips the inner switch, so in this state battle-channel
						// messages are neither applied nor logged as unknown.
						break;
					}
					
					switch (infoType)
					{
						case "action":
							// action and after_battle_recover are built the same way and both go
							// to Action with false; only the info_type differs.
							ActionInfo actionInfo = CreateActionInfo(data["info"], unixTime);
							battle.Action(actionInfo, false);

							break;
						case "after_battle_recover":
							ActionInfo recoverInfo = CreateActionInfo(data["info"], unixTime);
							battle.Action(recoverInfo, false);
							break;
						case "stance_prepare":
							// Stance preparation carries no units, so the message time is not
							// used.
							StancePrepareInfo stancePrepareInfo = CreateStancePrepareInfo(data["info"]);
							battle.StancePrepare(stancePrepareInfo);
							break;
						case "failed":
							// 戦闘力などをアップデート
							Unit failedUnit = CreateUnit(data["info"]["actor"], unixTime);
							battle.SyncUnit(failedUnit);
							break;
						// hot, mphot and dot all build a HotDotInfo the same way and differ only
						// in which battle method receives it.
						case "hot":
							// HPのホット受信
							HotDotInfo hotInfo = CreateHotDotInfo(data["info"], unixTime);
							battle.HpHot(hotInfo);
							
							break;
						case "mphot":
							// MPのホット受信
							HotDotInfo mpHotInfo = CreateHotDotInfo(data["info"], unixTime);
							battle.MpHot(mpHotInfo);
							break;
						case "hp_burst":
							// HPバースト受信
							HpBurstInfo hpBurstInfo = CreateHpBurstInfo(data["info"], unixTime);
							battle.HpBurst(hpBurstInfo);
							break;
						case "dot":
							// ドット受信
							HotDotInfo dotInfo = CreateHotDotInfo(data["info"], unixTime);
							battle.Dot(dotInfo);
							break;
						case "haste_recast":
							HasteRecastInfo hasteRecastInfo = CreateHasteRecastInfo(data["info"], unixTime);
							battle.HasteRecast(hasteRecastInfo);
							break;
						case "buff_notify":
							// info is a single buff object; CreateBuff requires it to contain an
							// actor unit.
							battle.BuffNotify(CreateBuff(data["info"], unixTime));
							break;
						case "battle_result":
							// won must be a JSON boolean for this cast.
							bool won = (bool)data["info"]["won"];
							battle.BattleResult(won, true);
							break;
						case "change_mode":
							// Built exactly like sync_all, but the player list goes to ChangeMode
							// instead.
							List<PlayerDetail> list = new List<PlayerDetail>();
							for (int i = 0; i < data["info"].Count; i++)
							{
								PlayerDetail playerDetail = CreatePlayerDetail(data["info"][i], unixTime);
								list.Add(playerDetail);
							}
							battle.ChangeMode(list);
							break;
						case "knockback":
							// Reads player_info from data itself rather than from data["info"],
							// unlike every other case here.
							PlayerDetail player = CreatePlayerDetail(data["player_info"], unixTime);
							battle.KnockBack(player);
							break;
						case "stamp":
							// The stamp object sits one level deeper, under info.stamp.
							Stamp stamp = CreateStamp(data["info"]["stamp"]);
							battle.NotifyStamp(stamp);
							break;
						case "battle_message":
							// Here info is a plain string, not an object.
							string msg = (string)data["info"];
							battle.ShowSmokeMsg(msg);
							break;
						case "mutate_enemy":
							// info is an array of units; each is built with its buffs, abilities
							// and effect info when those keys are present.
							List<Unit> units = new List<Unit>();
							for (int i = 0; i < data["info"].Count; i++) 
							{
								Unit unit = CreateUnit(data["info"][i], unixTime);
								units.Add(unit);
							}
							battle.MutateEnemy(units);
							break;
						case "gush_enemy":
							// A single unit object, unlike the array used by mutate_enemy.
							Unit gushUnit = CreateUnit(data["info"], unixTime);
							battle.GushEnemy(gushUnit);
							break;
						case "breaking_ability_barrier":
							// Only the battle index of the unit whose barrier broke is passed on.
							int index = (int)data["info"]["battle_index"];
							battle.BreakAbilityBarrier(index);
							break;
						case "sync_hate":
							Utils.Log("BattleCh sync_hate");
							// info is an array of units, rebuilt in full and passed to SyncHate in
							// array order.
							List<Unit> hateUnitList = new List<Unit>();
							for (int i = 0; i < data["info"].Count; i++)
							{
								hateUnitList.Add(CreateUnit(data["info"][i], unixTime));
							}
							battle.SyncHate(hateUnitList);
							break;
						default:
							Utils.LogError("BATTLE_CHANNEL_EVENT, not implemented: " + infoType);
							break;
					}
					break;
				default:
					Utils.LogError("FayeProxy.HandleBattleEvent error, illigal eventName");
					break;
			}
		}
		
		/// <summary>
		/// イベントデータからPlayerDetailを生成
		/// </summary>
		/// <returns>The player detail.</returns>
		/// <param name="json">Json.</param>
		private PlayerDetail CreatePlayerDetail(JsonData json, double unixTime)
		{
			// json2vo fills the plain fields first; units is then replaced by a list built through
			// CreateUnit, so each nested unit also gets its buffs, abilities and effect. Without a
			// units key the field keeps whatever json2vo left there.
			PlayerDetail playerDetail = new PlayerDetail();
			BaseProxy.json2vo(playerDetail, json);
			
			if (json.Keys.Contains("units")) 
			{
				playerDetail.units = new List<Unit>();
				
				for (int j = 0; j < json["units"].Count; j++)
				{
					playerDetail.units.Add(CreateUnit(json["units"][j], unixTime));
				}
			}
			
			return playerDetail;
		}
		
		/// <summary>
		/// イベントデータからUnitを生成
		/// </summary>
		/// <returns>The unit.</returns>
		/// <param name="json">Json.</param>
		private Unit CreateUnit(JsonData json, double unixTime)
		{
			Unit unit = new Unit();
			BaseProxy.json2vo(unit, json);
			// Written after json2vo, so the message time replaces any value json2vo may have set
			// in this field.
			unit.unixTime = unixTime;
			
			// Each nested collection is built only when its key exists. CreateUnit and CreateBuff
			// call each other: a buff carries its actor unit, which may carry buffs of its own, so
			// the depth follows the JSON nesting.
			if (json.Keys.Contains("buffs")) 
			{
				unit.buffs = new List<Buff>();
				
				for (int j = 0; j < json["buffs"].Count; j++)
				{
					unit.buffs.Add(CreateBuff(json["buffs"][j], unixTime));
				}
			}
			
			if (json.Keys.Contains("ability_info")) 
			{
				unit.ability_info = new List<Ability>();
				
				for (int j = 0; j < json["ability_info"].Count; j++)
				{
					// Abilities are filled by json2vo alone, with no nested handling.
					Ability ability = new Ability();
					BaseProxy.json2vo(ability, json["ability_info"][j]);
					unit.ability_info.Add(ability);
				}
			}
			
			if (json.Keys.Contains("effect_info")) 
			{
				unit.effect_info = CreateEffect(json["effect_info"]);
			}

			return unit;
		}
		
		/// <summary>
		/// イベントデータからEffectを生成
		/// </summary>
		/// <returns>The effect.</returns>
		/// <param name="json">Json.</param>
		private Battle.BattleInfo.Effect CreateEffect(JsonData json)
		{
			// json2vo runs first.
			Battle.BattleInfo.Effect effect = new Battle.BattleInfo.Effect();
			BaseProxy.json2vo(effect, json);
			
			// These three lists are replaced with new empty lists after json2vo, so a missing or
			// null key yields an empty list and never null.
			effect.hp_value         = new List<int>();
			effect.mp_value         = new List<int>();
			effect.barrier_hp_value = new List<int>();
			// The JSON keys double, counter and cover are copied by hand into the fields whose
			// names end in _flg.
			if (json.Keys.Contains("double"))
			{
				effect.double_flg = (bool)json["double"];
			}
			if (json.Keys.Contains("counter")) 
			{
				effect.counter_flg = (bool)json["counter"];
			}
			if (json.Keys.Contains("cover")) 
			{
				effect.cover_flg = (bool)json["cover"];
			}
			// A key that is present but holds null is skipped, leaving the list empty; each
			// element must be a JSON integer.
			if (json.Keys.Contains("hp_value") && json["hp_value"] != null)
			{
				for (int j = 0; j < json["hp_value"].Count; j++)
				{
					effect.hp_value.Add((int)json["hp_value"][j]);
				}
			}
			if (json.Keys.Contains("mp_value") && json["mp_value"] != null)
			{
				for (int j = 0; j < json["mp_value"].Count; j++)
				{
					effect.mp_value.Add((int)json["mp_value"][j]);
				}
			}
			if (json.Keys.Contains("barrier_hp_value") && json["barrier_hp_value"] != null)
			{
				for (int j = 0; j < json["barrier_hp_value"].Count; j++)
				{
					effect.barrier_hp_value.Add((int)json["barrier_hp_value"][j]);
				}
			}
			
			return effect;
		}
		
		/// <summary>
		/// イベントデータからActionInfoを生成
		/// </summary>
		/// <returns>The action info.</returns>
		/// <param name="json">Json.</param>
		private ActionInfo CreateActionInfo(JsonData json, double unixTime)
		{
			// action, targets and actor are read without a key check, unlike items, which is
			// optional and left unset when absent.
			ActionInfo actionInfo = new ActionInfo();
			
			// action詳細
			actionInfo.action = new ActionDetail();
			BaseProxy.json2vo(actionInfo.action, json["action"]);
			
			// targets
			actionInfo.targets = new List<Unit>();
			// Targets and actor go through CreateUnit, so each carries the message time and its
			// nested buffs and effects.
			for (int i = 0; i < json["targets"].Count; i++)
			{
				actionInfo.targets.Add(CreateUnit(json["targets"][i], unixTime));
			}
			
			// actor
			actionInfo.actor = this.CreateUnit(json["actor"], unixTime);
			
			// items
			if (json.Keys.Contains("items")) {
				actionInfo.items = new List<Item>();
				
				for (int j = 0; j < json["items"].Count; j++)
				{
					Item item = new Item();
					BaseProxy.json2vo(item, json["items"][j]);
					actionInfo.items.Add(item);
				}
			}
			
			return actionInfo;
		}
		
		/// <summary>
		/// イベントデータからStancePrepareInfoを生成
		/// </summary>
		/// <returns>The stance prepare info.</returns>
		/// <param name="json">Json.</param>
		private StancePrepareInfo CreateStancePrepareInfo(JsonData json)
		{
			// Filled by hand without json2vo. battle_index and name must be present; share_targets
			// is optional and stays unset when absent.
			StancePrepareInfo info = new StancePrepareInfo();
			info.battle_index = (int)json["battle_index"];
			info.name = (string)json["name"];
			if (json.Keys.Contains("share_targets")) 
			{
				info.share_targets = new List<int>();
				JsonData list = json["share_targets"];
				for (int i = 0; i < list.Count; i++) 
				{
					info.share_targets.Add((int)list[i]);
				}
			}
			
			return info;
		}
		
		/// <summary>
		/// イベントデータからBuffを生成
		/// </summary>
		/// <returns>The buff.</returns>
		/// <param name="json">Json.</param>
		private Buff CreateBuff(JsonData json, double unixTime)
		{
			// The actor key is read without a check, so every buff object must contain one.
			Buff buff = new Buff();
			BaseProxy.json2vo(buff, json);
			
			buff.actor = CreateUnit(json["actor"], unixTime);
			
			// Built through Ability's three-integer constructor from code, left_msec and
			// current_mp. A missing or null entry leaves the field as json2vo set it.
			if (json.Keys.Contains("switched_ability") && json["switched_ability"] != null) 
			{
				JsonData sA = json["switched_ability"];
				buff.switched_ability = new Ability((int)sA["code"], (int)sA["left_msec"], (int)sA["current_mp"]);
			}
			
			return buff;
		}
		
		/// <summary>
		/// イベントデータからHotDotInfoを生成
		/// </summary>
		/// <returns>The hot dot info.</returns>
		/// <param name="json">Json.</param>
		private HotDotInfo CreateHotDotInfo(JsonData json, double unixTime)
		{
			HotDotInfo hotInfo = new HotDotInfo();
			// After json2vo, value is set again explicitly, and actor is replaced with a fully
			// built Unit carrying the message time.
			BaseProxy.json2vo(hotInfo, json);
			hotInfo.value = (int)json["value"];
			hotInfo.actor = CreateUnit(json["actor"], unixTime);
			
			return hotInfo;
		}
		
		/// <summary>
		/// イベントデータからHpBurstInfoを生成
		/// </summary>
		/// <returns>The hp burst info.</returns>
		/// <param name="json">Json.</param>
		private HpBurstInfo CreateHpBurstInfo(JsonData json, double unixTime)
		{
			// No json2vo here; only value, actor and ability_name are read, and all three must be
			// present.
			HpBurstInfo info = new HpBurstInfo();
			info.value = (int)json["value"];
			info.actor = CreateUnit(json["actor"], unixTime);
			info.ability_name = (string)json["ability_name"];

			return info;
		}
		
		/// <summary>
		/// イベントデータからHasteRecastInfoを生成
		/// </summary>
		/// <returns>The haste recast info.</returns>
		/// <param name="json">Json.</param>
		private HasteRecastInfo CreateHasteRecastInfo(JsonData json, double unixTime)
		{
			// Only value and actor are read; both must be present.
			HasteRecastInfo info = new HasteRecastInfo();
			info.value = (int)json["value"];
			info.actor = CreateUnit(json["actor"], unixTime);
			return info;
		}
		
		/// <summary>
		/// イベントデータからStampを生成
		/// </summary>
		/// <returns>The stamp.</returns>
		/// <param name="json">Json.</param>
		private Stamp CreateStamp(JsonData json)
		{
			// in_battle, stamp_name and player_id must all be present as bool, string and int
			// respectively.
			Stamp stamp = new Stamp();
			stamp.in_battle = (bool)json["in_battle"];
			stamp.stamp_name = (string)json["stamp_name"];
			stamp.player_id = (int)json["player_id"];
			return stamp;
		}
   }
}
