/*
 * Talks to the player endpoints and merges their responses into shared client state. Requests for
 * account setup, the own player, other players, names, settings, login bonuses and the favorite
 * unit hand their results either to a callback or to App.core. UpdateSelfPlayerVO and
 * BuildPlayerVO form the central path: the response is merged into the existing App.core.playerVO
 * and the display ID is saved. Optional sections replace the matching collections only when their
 * keys are present. Config responses pass through UpdateConfigVO, which also copies volume and
 * effect settings onto App.main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;
using Facebook.Unity;
	

namespace Jalriren.Proxy
{
    public class PlayerProxy : BaseProxy
    {
        public PlayerProxy() { }

		/// <summary>
		/// Sends the chosen name, invite code, job and hair choices and passes the raw response to
		/// callback, which must be non-null.
		/// </summary>
		public void Confirm(string name, string invite_code, int job_code, int hair_style, int hair_color, Action<JsonData> callback)
		{
			var p = new JsonData();
			p["name"] = name;
			p["invite_code"] = invite_code;
			p["job_code"] = job_code;
			p["hair_style"] = hair_style;
			p["hair_color"] = hair_color;

			loader.PostJSON("/api/players/confirm.json", p, json => {
				callback(json);
			});
		}

        public void Create(string name, Action<JsonData> callback, AppLoader.ErrorCallback errorCallback = null)
        {
            var p = new JsonData();
            p["name"] = name;
            // The platform type comes from the static PlayerVO.osType, cast to its integer value.
            p["os_type"] = (int)PlayerVO.osType;
            loader.PostJSON("/api/players.json", p, json => {
                callback(json);
            }, errorCallback);
        }

        public void CheckPlayerCreated(Action<bool> callback, AppLoader.ErrorCallback errorCallback = null)
        {
            loader.GetJSON("/api/players/check_player_created.json", null, json => {
                // client_id is stored on the loader before the callback runs, so it is already set
                // when the caller learns whether a player exists.
                App.loader.client_id = (string)json["client_id"];
                bool player_created = (bool)json["player_created"];
                callback(player_created);
            }, errorCallback);
        }

        public void CanRestart(Action<bool,bool> callback)
        {
            loader.GetJSON("/api/players/can_restart.json", null, json => {
                // Both flags are read from one response and passed in order: solo first, raid
                // second.
                callback((bool)json["can_solo_restart"], (bool)json["can_raid_restart"]);
            });
        }

		public void LoadSelf(Action callback = null)
        {
            loader.GetJSON("/api/players.json", null, json => {
                // Merges into the existing App.core.playerVO rather than creating a new object, so
                // other holders of that reference see the update.
                UpdateSelfPlayerVO(json);
                if (callback != null) callback();
            });
        }

        public void LoadOther(int playerId, Action<PlayerVO, List<UnitVO>> callback)
        {
            var url = "/api/players/" + playerId + ".json";
            loader.GetJSON(url, null, json => {
                // A fresh PlayerVO is built for the other player, and each entry of the "units"
                // array goes through UnitProxy.BuildOrUpdateUnitVO in order.
                PlayerVO vo = BuildPlayerVO(json);
                List<UnitVO> list = new List<UnitVO>();
                for (int i = 0; i < json["units"].Count; i++)
                {
                    JsonData obj = json["units"][i];
                    UnitVO unitVo = App.proxy.unitProxy.BuildOrUpdateUnitVO(obj);
                    list.Add(unitVo);
                }
                callback(vo, list);
            });
        }

        public void LoadOtherFromDisplayId(int displayId, Action<PlayerVO,UnitVO> callback)
        {
            var p = new JsonData();
            p["display_id"] = displayId;
            loader.PostJSON("/api/players/search_display_id.json", p, json => {
                PlayerVO vo = BuildPlayerVO(json);
                // The search response carries a single "support_unit" object, not a unit list.
                UnitVO unitVo = App.proxy.unitProxy.BuildOrUpdateUnitVO(json["support_unit"]);
                callback(vo, unitVo);
            });
        }

        public void UpdateName(string name, Action callback, AppLoader.ErrorCallback error_callback = null)
        {
            var p = new JsonData();
            p["name"] = name;

            loader.PostJSON("/api/players/update_name.json", p, json => {
                // The name is taken from the response, not from the argument.
                App.core.playerVO.name = (string)json["name"];
                if (callback != null) callback();
            }, error_callback);
        }

        public void UpdateConfig(ConfigVO configVO, Action callback, AppLoader.ErrorCallback error_callback = null)
        {
            var p = configVO.ToParams();
            loader.PostJSON("/api/players/update_config.json", p, json => {
                UpdateConfigVO(json);
                // callback is called without a null check, so it must be supplied.
                callback();
            }, error_callback);
        }
        
        public void UpdateChatFilter(ConfigVO configVO, Action callback)
        {
            // Same flow as UpdateConfig, but sends the chat-filter parameter set built from
            // ConfigVO.
            var p = configVO.ToParamsForChat();
            loader.PostJSON("/api/players/update_chat_filter.json", p, json => {
                UpdateConfigVO(json);
                callback();
            });
        }

        public void LoginBonus(Action callback) 
        {
            loader.GetJSON("/api/players/login_bonus", null, json => {
                var tmp_vos = new List<LoginBonusVO>();
                // Null entries are skipped and every kept bonus is marked receivable. For example,
                // a response of [a, null, b] yields two LoginBonusVOs, which replace
                // App.core.loginBonusVOs.
                for (var i = 0; i < json.Count; i++) {
                    if (json[i] != null) {
                        var tmp_vo = new LoginBonusVO();
                        json2vo(tmp_vo, json[i]);

                        tmp_vo.canReceive = true;
                        tmp_vos.Add(tmp_vo);
                    }
                }
                App.core.loginBonusVOs = tmp_vos;
                
                if (callback != null) callback();
            }, null, null, true, false, false);
        }
        
        public void UpdateFavoriteUnit(int appearanceCode, Action callback)
        {
            var p = new JsonData();
            p ["appearance_code"] = appearanceCode;
            loader.PostJSON("/api/players/favorite_shikihime", p, _ => {
                // The response is discarded; the stored code is the argument itself.
                App.core.playerVO.favorite_appearance_code = appearanceCode;
                callback();
            }, null, false, null, true);
        }
        
        public void UpdateSelfPlayerVO(JsonData json)
        {
            PlayerVO vo = App.core.playerVO;
            BuildPlayerVO(json, vo);

            // The display ID is written to the saved PlayerID singleton and persisted on every
            // self update.
            SavableSingleton<PlayerID>.Instance.playerID = vo.display_id;
            SavableSingleton<PlayerID>.Instance.Save();

            var keys = json.Keys;

            // configsキーがある場合、configVOを更新する
            if (keys.Contains("configs")) {
                UpdateConfigVO(json["configs"]);
            }
        }

        /// <summary>
        /// When vo is given, fields are merged into that object; otherwise a new PlayerVO is
        /// created. Each optional section changes vo only when its key is in json, so a partial
        /// response leaves the other collections as they were.
        /// </summary>
        public PlayerVO BuildPlayerVO(JsonData json, PlayerVO vo = null)
        {
            if (vo == null) vo = new PlayerVO();
            json2vo(vo, json);

            var keys = json.Keys;

            if (keys.Contains("last_accessed_at")) {
                var lastAccessJson = json["last_accessed_at"];

                if (lastAccessJson != null) {
                    // Parsed only when the value is non-null; otherwise the previous timestamp is
                    // kept.
                    vo.last_accessed_at = DateTime.Parse(lastAccessJson.ToString());
                }
            }

            // Parties are written to the shared App.core.partyVOs, whichever vo is being built.
            if (keys.Contains("all_parties")) {
                App.core.partyVOs = BuildPartyVOs(json["all_parties"]);
            }
            
            if (keys.Contains("regions")) {
                vo.charRegions.Clear();
                for (var i = 0; i < json["regions"].Count; i++) {
                    var regionJson = json["regions"][i];
                    RegionVO regionVO = BuildRegionVO(regionJson);
                    vo.charRegions.Add(regionVO);
                }
            }

			if (keys.Contains("areas")) {
				// Areas go through BuildOrUpdateAreaVO, while regions, key rings, towers and
				// gachas use plain Build methods. Each of these collections is cleared first.
				vo.areas.Clear();
				for (var i=0; i < json["areas"].Count; i++) {
                    var areaJson = json["areas"][i];
					AreaVO areaVO = BuildOrUpdateAreaVO(areaJson);
					vo.areas.Add(areaVO);
				}
			}

            if (keys.Contains("key_rings")) {
                vo.keyRings.Clear();
                for (var i=0; i < json["key_rings"].Count; i++) {
                    var keyRingJson = json["key_rings"][i];
                    KeyRingVO keyRingVO = BuildKeyRingVO(keyRingJson);
                    vo.keyRings.Add(keyRingVO);
                }
            }

            // Towers and gachas are added keyed by tower_code and gacha_code respectively.
            if (keys.Contains("towers")) {
                vo.towers.Clear();
                for (var i=0; i < json["towers"].Count; i++) {
                    var towerJson = json["towers"][i];
                    TowerVO towerVO = BuildTowerVO(towerJson);
                    vo.towers.Add(towerVO.tower_code, towerVO);
                }
            }

            if (keys.Contains("gachas")) {
                vo.gachas.Clear();
                for (var i = 0; i < json["gachas"].Count; i++) {
                    var gachaJson = json["gachas"][i];
                    GachaVO gachaVO = BuildGachaVO(gachaJson);
                    vo.gachas.Add(gachaVO.gacha_code, gachaVO);
                }
            }

            if (keys.Contains("badge")) {
                // The shared badge is created on first use and then updated in place from the
                // response.
                App.core.badgeVO = App.core.badgeVO ?? new BadgeVO();
                App.core.badgeVO.UpdateBy(json["badge"]);
            }

            // A missing or null quest leaves next_challenge_quest unchanged.
            if (keys.Contains("next_challenge_quest")
                && json["next_challenge_quest"] != null)
            {
                vo.next_challenge_quest = App.proxy.questProxy.BuildQuestVO(json["next_challenge_quest"]);
            }

            if (keys.Contains("unlocked_tutorials"))
            {
                vo.unlocked_tutorials.Clear();
                foreach (KeyValuePair<string, JsonData> tutorialFlg in json["unlocked_tutorials"])
                {
                    // Each flag value is cast to bool and stored under its tutorial key.
                    vo.unlocked_tutorials[tutorialFlg.Key] = (Boolean)tutorialFlg.Value;
                }
                
                // Avatars are read only inside the tutorials block, so a response with "avatars"
                // but no "unlocked_tutorials" leaves vo.avatars unchanged.
                if (keys.Contains("avatars"))
                {
                    vo.avatars.Clear();
                    for (var i = 0; i < json["avatars"].Count; i++)
                    {
                        var addJson = json["avatars"][i];
                        var addVO = BuildAvatarVO(addJson);
                        vo.avatars.Add(addVO);                    
                    }
                }                
            }

            // Like the other sections, blocked players are cleared before being rebuilt.
            if (keys.Contains("blocked_players") && json["blocked_players"] != null) {
                // A null "blocked_players" value leaves the current list untouched.
                vo.blocked_players.Clear();
                for (int i = 0; i < json["blocked_players"].Count; i++) {
                    var blockVO = BuildVO<BlockVO>(json["blocked_players"][i]);
                    vo.blocked_players.Add(blockVO);
                }
            }

            if (keys.Contains("events") && json["events"] != null) {
                // Events and sub-stories get new dictionaries that replace the old ones instead of
                // clearing them, so code still holding a previous dictionary keeps its old
                // entries. A repeated event or sub-story code makes Dictionary.Add throw
                // ArgumentException.
                var events = new Dictionary<int, EventVO>();
                for (var i = 0; i < json["events"].Count; i++) {
                    var eventVO = new EventVO();
                    json2vo(eventVO, json["events"][i]);
                    events.Add(eventVO.event_code, eventVO);
                }

                vo.events = events;
            }

            if (keys.Contains("sub_stories") && json["sub_stories"] != null) {
                var subStories = new Dictionary<int, SubStoryVO>();
                for (var i = 0; i < json["sub_stories"].Count; i++) {
                    var subStoryVO = new SubStoryVO();
                    json2vo(subStoryVO, json["sub_stories"][i]);
                    subStories.Add(subStoryVO.sub_story_code, subStoryVO);
                }
                
                vo.sub_stories = subStories;
            }

            // Emblems follow the same clear-and-rebuild rule and are skipped when the value is
            // null.
            if (keys.Contains("emblems") && json["emblems"] != null) {
                vo.emblems.Clear();
                for (var i=0; i < json["emblems"].Count; i++) {
                    var json_emblem = json["emblems"][i];
                    var emblemVO = BuildVO<EmblemVO>(json_emblem);
                    vo.emblems.Add(emblemVO);
                }
            }
            
            return vo;
        }

        public List<PartyVO> BuildPartyVOs(JsonData json)
        {
            var partyVOs = new List<PartyVO>();
            for (var i = 0; i < json.Count; i++) {
                var jsonParty = json[i];
                var partyVO = new PartyVO();
                json2vo(partyVO, jsonParty);
                // Each party's "party_units" array is built separately through BuildPartyUnitVOs.
                partyVO.partyUnitVOs = BuildPartyUnitVOs(jsonParty["party_units"]);
                partyVOs.Add(partyVO);
            }
            return partyVOs;
        }

        public List<PartyUnitVO> BuildPartyUnitVOs(JsonData json)
        {
            var partyUnitVOs = new List<PartyUnitVO>();
            for (var i = 0; i < json.Count; i++) {
                var partyUnitVO = new PartyUnitVO(); 
                json2vo(partyUnitVO, json[i]);
                // Entries with unit_id 0 are dropped after parsing; for example, unit IDs [5, 0,
                // 9] give a list of two.
                if (partyUnitVO.unit_id == 0) continue;
                partyUnitVOs.Add(partyUnitVO);
            }
            return partyUnitVOs;
        }

        private void UpdateConfigVO(JsonData json)
        {
            // Merges into the shared App.core.configVO, then mirrors main, BGM and SE volume and
            // battle effect type onto App.main.
            json2vo(App.core.configVO, json);

            App.main.main_volume        = App.core.configVO.main_volume;
            App.main.bgm_volume         = App.core.configVO.bgm_volume;
            App.main.se_volume          = App.core.configVO.se_volume;
            App.main.battle_effect_type = App.core.configVO.battle_effect_type;
        }
    }
}
