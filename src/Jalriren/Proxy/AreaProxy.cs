/*
 * Area-related server calls built on the inherited loader, reading and writing the shared App.core
 * state. EnterArea posts the selected party kind and party indexes and ignores the response.
 * SoloBattleStart makes no request: it marks the current battle as solo and stores a new
 * SoloBattle with the given enemy groups. UpdateCharRegions replaces the player's charRegions with
 * regions built from the server's array. BuildOpenAreas turns an area array into string
 * dictionaries and collapses weekly areas to one entry per region.
 */
using Jalriren.Battle;
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jalriren.Proxy {
    public class AreaProxy : BattleProxy {
        public AreaProxy() { }

        public void EnterArea(int areaCode, int[] partyIndexes, Action callback) {
            JsonData json = new JsonData();
            json["party_kind"] = App.core.selectedPartyKind;
            json["party_indexes"] = partyIndexes.ToJsonData();
            
            // The response body is unused; the callback only signals that the request succeeded.
            loader.PostJSON(string.Format("/api/areas/{0}/enter.json", areaCode), json, delegate (JsonData __json) {
                callback();
            }, null, false, null, true, true, true);
        }

        public void SoloBattleStart(List<int> enemyGroupCodes, Action<SoloBattle> callback) {
            // App.core.currentBattleVO must already exist, because only its battleType is set
            // here.
            App.core.currentBattleVO.battleType = BattleVO.BattleType.SOLO;
            App.core.currentSoloBattle = new SoloBattle();
            App.core.currentSoloBattle.enemy_group_codes = enemyGroupCodes;

            callback(App.core.currentSoloBattle);
        }

        public void UpdateCharRegions(Action callback) {
            loader.GetJSON("/api/areas/char_regions.json", null, delegate (JsonData json) {
                // Clearing first makes the list match the response exactly, with no entries left
                // from an earlier call.
                App.core.playerVO.charRegions.Clear();

                for (int i = 0; i < json.Count; i++) {
                    RegionVO regionVO = BuildRegionVO(json[i]);
                    App.core.playerVO.charRegions.Add(regionVO);
                }

                callback();

            }, null, null, true, true);
        }

        public List<Dictionary<string, string>> BuildOpenAreas(JsonData jsonData){
            // Input that is not an array returns null rather than an empty list.
            if (jsonData.IsArray) {

                List<int> codelist = new List<int>();
                Debug.unityLogger.Log("areaProxy.BuildOpenAreas");
                List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
                for (int i = 0; i < jsonData.Count; i++) {
                    JsonData jd = jsonData[i];
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    bool weekly = (bool)jd["is_weekly"];
                    int regionCode = (int)jd["region_code"];
                    // Only weekly entries are recorded in codelist, so only weekly entries are
                    // skipped as duplicates. For example, region 5 weekly, region 5 weekly, then
                    // region 5 regular gives the first weekly entry (with an empty area_name) and
                    // the regular one.
                    if(weekly && codelist.Contains(regionCode)){
                        continue;
                    }
                    dic["region_name"] = (string)jd["region_name"];
                    dic["region_code"] = ((int)jd["region_code"]).ToString();

                    if(weekly){
                        dic["area_name"] = "";
                        codelist.Add(regionCode);
                    }else{
                        dic["area_name"] = (string)jd["area_name"];
                    }
                    // Stored as the strings "true" or "false" because the dictionary holds only
                    // strings.
                    dic["story"] = ((bool)jd["story"]) ? "true" : "false";
                    Debug.unityLogger.Log("open area exists region_name:" + (string)jd["region_name"] + " area_name:" + (string)jd["area_name"]);
                    results.Add(dic);

                }
                return results;
            }
            return null;
        }

    }
}
