/*
 * Converts LitJson data from the server into view-object instances and returns them to callers.
 * The reflective json2vo does the generic work: it copies each top-level scalar JSON value into a
 * public instance field or property whose name matches the key exactly. The per-type builders call
 * it first, then fill whatever it cannot handle, such as nested objects, arrays, renamed keys and
 * date strings. UpdateUnitVO and UpdateUnitVOs merge unit data into the shared App.core.unitVOs
 * list, so they change state that other code reads.
 */
using System;
using LitJson;
using System.Reflection;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using UnityEngine;
using UniRx;
using System.Linq;

namespace Jalriren.Proxy {
	public class BaseProxy {
		/// <summary>
		/// Reads the AppLoader singleton again on every access; no reference is cached here.
		/// </summary>
		protected AppLoader loader {get{return AppLoader.Instance;}}

		/// <summary>
		/// Only scalar values are copied. Nulls, arrays and nested objects are skipped, and so are
		/// keys with no matching public instance member. Names are matched case-sensitively. When a
		/// key matches both a field and a property, only the field is set. A member whose type is
		/// not int, bool, string, double or float is left unchanged without any log.
		/// </summary>
		public static void json2vo(System.Object vo, JsonData json) {
			Type vo_type = vo.GetType();
			if (json == null) {
				Utils.LogError("invalid json. null");
				return;
			}
			if (json.IsArray) {
				Utils.LogError("invalid json type: Array.");
				return;
			}
			foreach (String key in json.Keys) {
				JsonData value = json[key];
				if (value == null) {
					continue;
				}
				if (value.IsArray) {
					continue;
				}
				if (value.IsObject) {
					continue;
				}
				// Both lookups run for every key, but the property is used only when no field with
				// that name exists.
				FieldInfo field = vo_type.GetField(key, BindingFlags.Public | BindingFlags.Instance);
				PropertyInfo property = vo_type.GetProperty(key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null) {
					Type fieldType = field.FieldType;
					if (fieldType == typeof(int)) {
						field.SetValue(vo, (int)value);
					}
					else if (fieldType == typeof(bool)) {
						field.SetValue(vo, (bool)value);
					}
					else if (fieldType == typeof(System.String)) {
						field.SetValue(vo, (string)value);
					}
					else if (fieldType == typeof(double)) {
						// A JSON number written without a decimal point arrives as an int, so a
						// double member accepts either form. Any other JSON kind is logged instead
						// of assigned.
						if (value.IsInt) {
							field.SetValue(vo, (int)value);
						} else if (value.IsDouble) {
							field.SetValue(vo, (double)value);
						} else {
							Utils.LogError("[BaseProxy.json2vo] parse error key: " + key);
						}
					}
					else if (fieldType == typeof(float)) {
						/// not supported yet
						Utils.LogError("[BaseProxy.json2vo] not supported key:" + key + " fieldType:" + fieldType);
					}
				}
				else if (property != null) {
					Type propertyType = property.PropertyType;
					if (propertyType == typeof(int)) {
						property.SetValue(vo, (int)value, null);
					}
					else if (propertyType == typeof(bool)) {
						property.SetValue(vo, (bool)value, null);
					}
					else if (propertyType == typeof(System.String)) {
						property.SetValue(vo, (string)value, null);	
					}
					else if (propertyType == typeof(double)) {
						if (value.IsInt) {
							property.SetValue(vo, (int)value, null);
						} else if (value.IsDouble) {
							property.SetValue(vo, (double)value, null);
						} else {
							Utils.LogError("[BaseProxy.json2vo] parse error key: " + key);
						}
					}
					else if (propertyType == typeof(float)) {
						/// not supported yet
						Utils.LogError("[BaseProxy.json2vo] not supported key:" + key + " propertyType:" + propertyType);
					}
				}
			}
		}

		/// <summary>
		/// Same as json2vo, but the instance is created here. Extra steps that a specialised
		/// builder would perform are not applied.
		/// </summary>
		public T BuildVO<T>(JsonData json) where T: new() {
			T vo = new T();
			json2vo(vo, json);
			return vo;
		}

		/// <summary>
		/// Expects an array and builds one element per index in order. An empty array gives an
		/// empty list.
		/// </summary>
		public List<T> BuildVOs<T>(JsonData json) where T: new() {
			var voList = new List<T>();
			for(int i = 0; i < json.Count; ++i) {
				var vo = new T();
				json2vo(vo, json[i]);
				voList.Add(vo);
			}
			return voList;
		}

		public QuestMasterVO BuildQuestMasterVO(JsonData json) {
			QuestMasterVO vo = new QuestMasterVO();
			json2vo (vo, json);
			// Runs after json2vo and overwrites whatever it set. ToString also turns a non-string
			// value into text.
			if (json.Keys.Contains("beginning_at") && json["beginning_at"] != null) {
				vo.beginning_at = json["beginning_at"].ToString ();
			}
			if (json.Keys.Contains("end_at") && json["end_at"] != null) {
				vo.end_at = json["end_at"].ToString ();
			}

			return vo;
		}

		public List<QuestMasterVO> BuildQuestMasterVOs(JsonData json) {
			var questMasterList = new List<QuestMasterVO>();
			for (int i = 0; i < json.Count; ++i) {
				var questMasterVO = BuildQuestMasterVO (json [i]);
				questMasterList.Add (questMasterVO);
			}
			return questMasterList;
		}

		public TipsVO BuildTipsVO(JsonData json) {
			var vo = new TipsVO ();
			json2vo (vo, json);
			// The JSON keys are copied into members with the _str suffix, whose names json2vo
			// would not match.
			if (json.Keys.Contains("beginning_at") && json["beginning_at"] != null) {
				vo.beginning_at_str = (string)json["beginning_at"];
			}
			if (json.Keys.Contains("end_at") && json["end_at"] != null) {
				vo.end_at_str = (string)json["end_at"];
			}
			return vo;
		}

		public List<TipsVO> BuildTipsVOs(JsonData json) {
			var vo_list = new List<TipsVO> ();
			for (int i = 0; i < json.Count; ++i) {
				var vo = BuildTipsVO (json [i]);
				vo_list.Add (vo);
			}
			return vo_list;
		}

		public VoiceMasterVO BuildVoiceMasterVOs(JsonData json) {
			var vo = new VoiceMasterVO();
			json2vo (vo, json);
			// Both keys are read without a presence check, so the input must contain them, even if
			// the value is null.
			if (json["beginning_at"] != null) {
				vo.beginning_at_str = (string)json["beginning_at"];
			}
			if (json["end_at"] != null) {
				vo.end_at_str = (string)json["end_at"];
			}
			return vo;
		}

		public List<VoiceMasterVO> BuildVoiceMasters(JsonData json) {
			var vo_list = new List<VoiceMasterVO>();
			for (int i = 0; i < json.Count; ++i) {
				var vo = BuildVoiceMasterVOs(json [i]);
				vo_list.Add(vo);
			}
			return vo_list;
		}

		protected ItemVO BuildItemVO(JsonData json) {
			var vo = new ItemVO();
			json2vo(vo, json);
			return vo;
		}

		protected List<ItemVO> BuildItemVOs(JsonData json) {
			var vo_list = new List<ItemVO>();
			for(int i = 0; i < json.Count; ++i) {
				// Logs every raw element before it is converted.
				Debug.Log (json [i]);
				var vo = BuildItemVO(json[i]);
				vo_list.Add(vo);
			}
			return vo_list;
		}

		/// <summary>
		/// A null input gives null. All three bonus arrays must be present, and their ints are
		/// appended to the lists already on the new instance.
		/// </summary>
		protected ActiveAbilityVO BuildActiveAbilityVO(JsonData json) {
			if (json == null) {
				return null;
			}
			var vo = new ActiveAbilityVO();
			json2vo(vo, json);
			for(int i = 0; i < json["bonus1_attrs"].Count; ++i) {
				vo.bonus1_attrs.Add((int)json["bonus1_attrs"][i]);
			}
			for(int i = 0; i < json["bonus2_attrs"].Count; ++i) {
				vo.bonus2_attrs.Add((int)json["bonus2_attrs"][i]);
			}
			for(int i = 0; i < json["bonus3_attrs"].Count; ++i) {
				vo.bonus3_attrs.Add((int)json["bonus3_attrs"][i]);
			}
			return vo;
		}

		/// <summary>
		/// A non-array input is logged and ignored. Otherwise each element is merged through
		/// UpdateUnitVO in array order.
		/// </summary>
		public void UpdateUnitVOs(JsonData units) {
			if (units.IsArray == false) {
				Utils.LogError("[UnitProxy.updateUnitVOs] invalid units, is not array");
				return;
			}
			for(int i = 0; i < units.Count; i++) {
				UpdateUnitVO(units[i]);
			}
		}

		/// <summary>
		/// With a vo argument, that object is updated in place. Scalars absent from the JSON keep
		/// their old values, and the three sections below are replaced only when their keys are
		/// present. SetEffects runs on every call, after all updates.
		/// </summary>
		public UnitVO BuildOrUpdateUnitVO(JsonData json, UnitVO vo = null) {
			if (vo == null) {
				vo = new UnitVO();
			}
			json2vo(vo, json);
			var keys = json.Keys;
			if (keys.Contains("total_attrs")) {
				// total_attrs is a positional array. A status name X becomes property total_X,
				// except that hp and mp become max_hp and max_mp.
				UpdateUnitAttrs(json["total_attrs"], vo, "total_", string.Empty, "max_", 0);
			}
			if (keys.Contains("passive_abilities")) {
				if (vo.passive_abilities != null) {
					// The old list is cleared rather than added to, so a repeated update does not
					// duplicate abilities. The list is re-sorted by code after rebuilding.
					vo.passive_abilities.Clear();
				} else {
					vo.passive_abilities = new List<PassiveAbilityVO>();
				}
				JsonData passive_abilities_json = json["passive_abilities"];
				for (int k = 0; k < passive_abilities_json.Count; k++) {
					vo.passive_abilities.Add(BuildPassiveAbilityVO(passive_abilities_json[k]));
				}
				vo.passive_abilities.Sort(PassiveAbilityVO.CodeAscending);
			}
			if (keys.Contains("active_ability_codes")) {
				if (vo.active_ability_codes != null) {
					vo.active_ability_codes.Clear();
					// _active_abilities is reset only when an existing code list is reused. A
					// newly created list leaves it as it was.
					vo._active_abilities = null;
				} else {
					vo.active_ability_codes = new List<int>();
				}

				var active_ability_codes_json = json["active_ability_codes"];
				foreach (JsonData active_ability_code in active_ability_codes_json) {
					vo.active_ability_codes.Add((int)active_ability_code);
				}
			}
			vo.SetEffects();

			return vo;
		}

		/// <summary>
		/// Element i of json_array is written to the property named after
		/// UnitVO.STATUS_LIST[status_list_offset + i]. Each target must be a public int property
		/// that exists, and the array must not reach past the end of STATUS_LIST. Passing an empty
		/// hp_mp_prefix makes hp and mp use attr_prefix like the other names.
		/// </summary>
		public void UpdateUnitAttrs(JsonData json_array, UnitVO vo, string attr_prefix = "", string attr_suffix = "", string hp_mp_prefix = "", int status_list_offset = 0) {
			int offset = status_list_offset;
			for (int i = 0; i < json_array.Count; i++) {
				var status_name = UnitVO.STATUS_LIST[offset++];
				var type = vo.GetType();
				string property_name = null;
				// Example: with prefixes "total_" and "max_" and an empty suffix, the name "hp"
				// becomes "max_hp", while any other name X becomes "total_X".
				if (hp_mp_prefix != string.Empty && (status_name == "hp" || status_name == "mp")) {
					property_name = hp_mp_prefix + status_name + attr_suffix;
				} else {
					property_name = attr_prefix + status_name + attr_suffix;
				}
				
				var prop_info = type.GetProperty(property_name, BindingFlags.Public | BindingFlags.Instance);
				prop_info.SetValue(vo, (int)json_array[i], null);
			}
		}

		/// <summary>
		/// Appends each comma-separated entry as an int, so "1,4,7" appends 1, 4 and 7. An empty
		/// string splits into one empty entry, which int.Parse rejects with a FormatException.
		/// </summary>
		private void ParseEquipableTypes(string s_types, List<int> e_types) {
			string[] s = s_types.Split(new char[]{','});
			for (int i = 0; i < s.Length; i++) {
				e_types.Add(int.Parse (s[i]));
			}
		}

		/// <summary>
		/// The whole shared list is scanned. Every unit with a matching id is updated in place, and
		/// the last one updated is returned. If none matches, a new UnitVO is built from src,
		/// appended and returned. The id key is required.
		/// </summary>
		public UnitVO UpdateUnitVO(JsonData src) {
			var found = false;
			var id = (int)src["id"];
			UnitVO updatedUnitVO = null;
			App.core.unitVOs.ForEach (delegate(UnitVO dst) {
				if (dst.id == id) {
					updatedUnitVO = BuildOrUpdateUnitVO(src, dst);
					found = true;
				}
			});
			if (found == false) {
				updatedUnitVO = BuildOrUpdateUnitVO(src);
				App.core.unitVOs.Add(updatedUnitVO);
			}
			return updatedUnitVO;
		}

		protected BattleResultVO BuildBattleResultVO(JsonData json) {
			var vo = new BattleResultVO();
			json2vo (vo, json);
			if (json.Keys.Contains ("reward") && json ["reward"] != null) {
				vo.reward = BuildBattleRewardVO (json ["reward"]);
			}
			if (json.Keys.Contains ("achievement") && json["achievement"] != null) {
				vo.achievementVO = BuildAchievementVO(json["achievement"]);
			}
			if (json.Keys.Contains ("area") && json ["area"] != null) {
				// The area is built as a new AreaVO and is not merged into any existing area
				// object.
				vo.areaVO = BuildOrUpdateAreaVO (json ["area"]);
			}
			if (json.Keys.Contains ("tower_chest") && json ["tower_chest"] != null) {
				vo.tower_chest = BuildTowerChestVO (json ["tower_chest"]);
			}
			if(json.Keys.Contains("mission_reward_item") && json["mission_reward_item"] != null) {
				vo.mission_reward_item = BuildItemVO(json["mission_reward_item"]);
			}
			return vo;
		}

		protected BattleRewardVO BuildBattleRewardVO(JsonData json) {
			var vo = new BattleRewardVO();
			json2vo(vo, json);
			// The list is created even when items is missing, so callers never receive null here.
			vo.battleRewardItemVOs = new List<BattleRewardItemVO>();
			if (json.Keys.Contains ("items") && json ["items"] != null) {
				JsonData itemsjson = json ["items"];
				for (int i = 0; i < itemsjson.Count; ++i) {
					BattleRewardItemVO battleRewardItemVO = new BattleRewardItemVO ();
					JsonData battleRewardItemJson = itemsjson [i];
					battleRewardItemVO.itemVO = new ItemVO ();
					json2vo (battleRewardItemVO.itemVO, battleRewardItemJson);
					// The JSON keys code and kind are copied by hand because their names differ
					// from the target members. Both keys are required on each item.
					battleRewardItemVO.itemVO.item_code = (int)battleRewardItemJson ["code"];
					battleRewardItemVO.kind = (int)battleRewardItemJson ["kind"];
					vo.battleRewardItemVOs.Add(battleRewardItemVO);
				}
			}
			return vo;
		}

		public AreaVO BuildOrUpdateAreaVO(JsonData json, AreaVO vo = null) {
			if (vo == null) {
				vo = new AreaVO ();
			}
			json2vo(vo, json);
			// Each timestamp key follows the same three cases. Present with a value, it is parsed
			// with DateTime.Parse. Present as null, it becomes DateTime.MinValue. Absent, the
			// value already on an updated vo is kept.
			if (json.Keys.Contains("reward_received_at")) {
				JsonData reward_received_atjson = json ["reward_received_at"];
				if (reward_received_atjson != null) {
					vo.reward_received_at = DateTime.Parse(reward_received_atjson.ToString());
				} else {
					vo.reward_received_at = DateTime.MinValue;
				}
			}

			if (json.Keys.Contains("first_mission_finished_at")) {
				JsonData first_mission_finished_atjson = json ["first_mission_finished_at"];
				if (first_mission_finished_atjson != null) {
					vo.first_mission_finished_at = DateTime.Parse(first_mission_finished_atjson.ToString());
				} else {
					vo.first_mission_finished_at = DateTime.MinValue;
				}
			}
			if (json.Keys.Contains("second_mission_finished_at")) {
				JsonData second_mission_finished_atjson = json ["second_mission_finished_at"];
				if (second_mission_finished_atjson != null) {
					vo.second_mission_finished_at = DateTime.Parse(second_mission_finished_atjson.ToString());
				} else {
					vo.second_mission_finished_at = DateTime.MinValue;
				}
			}
			if (json.Keys.Contains("last_mission_finished_at")) {
				JsonData last_mission_finished_atjson = json ["last_mission_finished_at"];
				if (last_mission_finished_atjson != null) {
					vo.last_mission_finished_at = DateTime.Parse(last_mission_finished_atjson.ToString());
				} else {
					vo.last_mission_finished_at = DateTime.MinValue;
				}
			}
			return vo;
		}

		public KeyRingVO BuildKeyRingVO(JsonData json) {
			var vo = new KeyRingVO ();
			// The list is created before parsing. passive_ability_codes must be present.
			vo.passiveAbilityCodes = new List<int> ();
			json2vo (vo, json);
			JsonData json_passive_ability_codes = json ["passive_ability_codes"];
			foreach (JsonData code in json_passive_ability_codes) {
				vo.passiveAbilityCodes.Add((int)code);
			}
			return vo;
		}

		public RegionVO BuildRegionVO(JsonData json) {
			RegionVO vo = new RegionVO();
			json2vo(vo, json);
			return vo;
		}

		public SpeedRunMissionMasterVO BuildSpeedRunMissionMasterVO(JsonData json) {
			SpeedRunMissionMasterVO vo = new SpeedRunMissionMasterVO();
			json2vo(vo, json);
			// Always non-null; stays empty when excluded_attributes is absent.
			vo.excluded_attributes = new List<int> ();
			if (json.Keys.Contains ("excluded_attributes")) {
				foreach (JsonData attribute in json["excluded_attributes"]) {
					vo.excluded_attributes.Add ((int)attribute);
				}
			}
			return vo;
		}

		/// <summary>
		/// Does not use json2vo. Only levelup_times and add_exp are read, and both are required.
		/// </summary>
		protected LevelUpResultUnitVO BuildLevelUpResultUnitVO(JsonData json, UnitVO unitVO) {
			LevelUpResultUnitVO vo = new LevelUpResultUnitVO();
			vo.unitVO = unitVO;
			vo.levelup_times = (int)json["levelup_times"];
			vo.add_exp = (int)json["add_exp"];
			return vo;
		}

		protected PassiveAbilityVO BuildPassiveAbilityVO(JsonData json) {
			if (json == null) {
				return null;
			}
			PassiveAbilityVO vo = new PassiveAbilityVO();
			json2vo(vo, json);
			return vo;
		}

		protected List<PassiveAbilityMasterVO> BuildPassiveAbilityMasterVOs(JsonData jsons) {
			if (jsons == null) {
				return null;
			}
			var passive_ability_masters = new List<PassiveAbilityMasterVO>();
			for (int i = 0; i < jsons.Count; i++) {
				var passive_ability_master_vo = new PassiveAbilityMasterVO();
				json2vo(passive_ability_master_vo, jsons[i]);
				passive_ability_masters.Add(passive_ability_master_vo);
			}
			return passive_ability_masters;
		}

		/// <summary>
		/// A null input gives null. unit_index is required. unit_id is added only when non-null, so
		/// callers must check for the key before reading it.
		/// </summary>
		protected List<Dictionary<string, int>> buildParyUnitsVOs(JsonData json) {
			if (json == null) {
				return null;
			}
			var list = new List<Dictionary<string, int>>();
			list.Clear();
			for(int i = 0; i < json.Count; i++) {
				var unit = new Dictionary<string, int>();
				if (json[i]["unit_id"] != null) {
					unit.Add("unit_id", (int)json[i]["unit_id"]);	
				}
				unit.Add("unit_index", (int)json[i]["unit_index"]);
				list.Add(unit);
			}
			return list;
		}

		protected StoryVO BuildStoryVO(JsonData json) {
			if (json == null) {
				return null;
			}
			var vo = new StoryVO();
			json2vo(vo, json);
			if (json.Keys.Contains("scenes") && json["scenes"] != null) {
				var scenes = json["scenes"];
				for (int i = 0; i < scenes.Count; i++) {
					var scene_vo = new SceneVO();
					json2vo(scene_vo, scenes[i]);
					vo.sceneVOs.Add(scene_vo);
					// The scene is added to the list before ReplacePlayerName and ExtractCommand
					// run. Because it is the same object, the list holds the processed scene.
					scene_vo.ReplacePlayerName();
					scene_vo.ExtractCommand();
				}
			}
			return vo;
		}

		public static MatchingVO BuildMatchingVO(JsonData json) {
			if (json == null) {
				return null;
			}
			var vo = new MatchingVO();
			json2vo(vo, json);
			// max_member_num and min_member_num fill the player limits only when the
			// matching_player_* keys are absent. When those keys are present, json2vo has already
			// copied them.
			if(json.Keys.Contains("max_member_num") && !json.Keys.Contains("matching_player_max")) {
				vo.matching_player_max = (int)json["max_member_num"];
			}
			if(json.Keys.Contains("min_member_num") && !json.Keys.Contains("matching_player_min")) {
				vo.matching_player_min = (int)json["min_member_num"];
			}
			if(json.Keys.Contains("status")) {
				// status is wrapped in a new ReactiveProperty, and InitReactiveProperty is called
				// only after it exists.
				vo.status = new ReactiveProperty<int>((int)json["status"]);	
				vo.InitReactiveProperty();
			}
			List<UnitVO> partyUnits = null;

			// Party units are parsed before players so that each player can pick out its own
			// units.
			if (json.Keys.Contains ("party_units_json")) {
				partyUnits = new List<UnitVO>();
				for(int i = 0; i < json["party_units_json"].Count; i++) {
					JsonData j = json["party_units_json"][i];
					UnitVO unitVO = new UnitVO();
					json2vo(unitVO, j);
					partyUnits.Add(unitVO);
				}
			}


			if (json.Keys.Contains ("players_json")) {
				JsonData players = json ["players_json"];
				vo.raidPlayers = new ReactiveCollection<RaidPlayerVO> ();
				for (int i = 0; i < players.Count; ++i) {
					var raidPlayers = new RaidPlayerVO();
					raidPlayers.playerVO = App.proxy.playerProxy.BuildPlayerVO (players [i], null);
					if (partyUnits != null) {
						// Units are assigned by matching player_id with the player's id. For
						// example, a player with id 7 receives every unit whose player_id is 7.
						// Without party_units_json, partyUnitVOs is not assigned.
						List<UnitVO> partyUnitVOs = partyUnits.Where(delegate(UnitVO unitVO) {
							return unitVO.player_id == raidPlayers.playerVO.id;
						}).ToList<UnitVO>();
						raidPlayers.partyUnitVOs = partyUnitVOs;
					}
					vo.raidPlayers.Add (raidPlayers);
				}
			}

			if (json.Keys.Contains ("event")) {
				vo.is_event = (bool)json ["event"];
			}
			if (json.Keys.Contains ("secret_key") && json ["secret_key"] != null) {
				vo.secret_key = (string)json ["secret_key"];
			} else {
				// A missing or null secret_key becomes an empty string, not null.
				vo.secret_key = string.Empty;
			}
			// Records the local App.Now at the moment of parsing.
			vo.receiveDate = App.Now;
			return vo;
		}

		public static RaidMasterVO BuildRaidMasterVO(JsonData json) {
			var vo = new RaidMasterVO();
			json2vo(vo, json);
			// The JSON key event is copied into is_event, which json2vo cannot match by name.
			if(json.Keys.Contains("event")) {
				vo.is_event = (bool)json["event"];
			}
			return vo;
		}

		protected ActiveAbilityMasterVO BuildActiveAbilityMaster(JsonData json) {
			var vo = new ActiveAbilityMasterVO();
			json2vo(vo, json);
			// The four attribute arrays are required. switch_target_codes is optional.
			for(int i = 0; i < json["bonus1_attrs"].Count; ++i) {
				vo.bonus1_attrs.Add((int)json["bonus1_attrs"][i]);
			}
			for(int i = 0; i < json["bonus2_attrs"].Count; ++i) {
				vo.bonus2_attrs.Add((int)json["bonus2_attrs"][i]);
			}
			for(int i = 0; i < json["bonus3_attrs"].Count; ++i) {
				vo.bonus3_attrs.Add((int)json["bonus3_attrs"][i]);
			}
			for(int i = 0; i < json["attack_attrs"].Count; ++i) {
				vo.attack_attrs.Add((int)json["attack_attrs"][i]);
			}
			if (json.Keys.Contains("switch_target_codes")) {
				for(int i = 0; i < json["switch_target_codes"].Count; ++i) {
					vo.switch_target_codes.Add((int)json["switch_target_codes"][i]);
				}
			}

			return vo;
		}

		public AchievementVO BuildAchievementVO(JsonData json) {
			var vo = new AchievementVO ();
			// Only the main key is checked; its -count companion must then be present too.
			if (json.Keys.Contains ("take")) {
				vo.takeDamages = BuildAchievementDictionary (json ["take"]);
				vo.takeDamagesCount = BuildAchievementDictionary (json ["take-count"]);
			}
			if (json.Keys.Contains ("give")) {
				vo.giveDamages = BuildAchievementDictionary (json ["give"]);
				vo.giveDamagesCount = BuildAchievementDictionary (json ["give-count"]);
			}
			if (json.Keys.Contains ("heal")) {
				vo.heal = BuildAchievementDictionary (json ["heal"]);
				vo.healCount = BuildAchievementDictionary (json ["heal-count"]);
			}
			return vo;
		}

		/// <summary>
		/// Pairs the object's keys, parsed as ints, with its values by position, and stores each
		/// value as an absolute number. Example: {"3": -120, "5": 40} gives {3: 120, 5: 40}. A
		/// non-numeric key makes int.Parse throw.
		/// </summary>
		public Dictionary<int, int> BuildAchievementDictionary(JsonData json) {
			var dic = new Dictionary<int, int>();
			var keys = json.Keys;
			var key_int_list = keys.Select(int.Parse).ToList<int>();
			for (int i = 0; i < json.Count; ++i) {
				dic.Add(key_int_list[i], Math.Abs((int)json[i]));
			}
			return dic;
		}

		public TowerVO BuildTowerVO(JsonData json) {
			var vo = new TowerVO ();
			json2vo (vo, json);
			// units and chests must both be present. Each unit is a plain json2vo copy, and each
			// chest goes through BuildTowerChestVO for its date.
			for (int i = 0; i < json["units"].Count; ++i) {
				JsonData iJson = json ["units"] [i];
				var unitVO = new TowerUnitVO ();
				json2vo (unitVO, iJson);
				vo.units.Add (unitVO);
			}
			for (int i = 0; i < json["chests"].Count; ++i) {
				vo.chests.Add (BuildTowerChestVO (json["chests"][i]));
			}
			// last_revived_at must exist as a key. A null value leaves the default in place.
			if (json ["last_revived_at"] != null) {
				vo.last_revived_at = DateTime.Parse (json ["last_revived_at"].ToString ());
			}
			return vo;
		}

		public TowerChestVO BuildTowerChestVO(JsonData json) {
			var vo = new TowerChestVO ();
			json2vo (vo, json);

			// dropped_at must exist as a key. When it is null, the field keeps its default.
			if (json ["dropped_at"] != null) {
				vo.dropped_at = DateTime.Parse (json ["dropped_at"].ToString ());
			}
			return vo;
		}

		public GachaVO BuildGachaVO(JsonData json) {
			var vo = new GachaVO ();
			json2vo (vo, json);

			// last_free_at is required as a key and parsed only when non-null.
			if (json ["last_free_at"] != null) {
				vo.last_free_at = DateTime.Parse (json ["last_free_at"].ToString ());
			}

			return vo;
		}

		/// <summary>
		/// Plain reflective copy with no extra steps.
		/// </summary>
		public PlayerVOBase BuildPlayerVOBase(JsonData json) {
			var player = new PlayerVOBase();
			json2vo(player, json);
			return player;
		}

		public AvatarVO BuildAvatarVO (JsonData json) {
			var vo = new AvatarVO ();
			json2vo (vo, json);
			// bonus_period must be present as a key. It is parsed only when non-null.
			if (json ["bonus_period"] != null) {
				vo.bonus_period = DateTime.Parse (json ["bonus_period"].ToString ());
			}
			return vo;
		}
	}
}
