/*
 * Exchanges the player's garden layout with the server and keeps the shared copy in App.core. Load
 * replaces App.core.gardenObjectVOs with the server's objects, numbers them, and refreshes the
 * hunting fields on App.core. Save later serializes that same list through
 * BuildGardenObjectVOsParams, so it needs the list to have been filled first. ReceiveGardenAp only
 * updates the player's ap, and LoadOtherGardenInfo builds another player's garden without touching
 * shared state.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;

namespace Jalriren.Proxy{
    public class GardenProxy : BaseProxy{
        public GardenProxy(){
        }
        /// <summary>
        /// Each object's index is set to its list position, so the first object in the response
        /// gets index 0. The ap value is handed to the callback rather than stored. A missing or
        /// null next_challenge_quest clears the player's quest, and a missing or null
        /// hunting_status falls back to 0, so values from an earlier load never survive.
        /// </summary>
        public void Load(Action<List<GardenObjectVO>, int> callback, Boolean showTips = false){
            loader.GetJSON("/api/gardens.json", null, json => {
                int ap = (int)json["ap"];
                App.core.gardenObjectVOs = BuildVOs<GardenObjectVO>(json["garden_objects"]);
                for(int i = 0; i < App.core.gardenObjectVOs.Count; i++){
                    App.core.gardenObjectVOs[i].index = i;
                }
                //狩り関連
                if(json.Keys.Contains("next_challenge_quest") && json["next_challenge_quest"] != null){
                    App.core.playerVO.next_challenge_quest = App.proxy.questProxy.BuildQuestVO(json["next_challenge_quest"]);
                }else{
                    App.core.playerVO.next_challenge_quest = null;
                }
                if(json.Keys.Contains("hunting_status") && json["hunting_status"] != null){
                    App.core.huntingStatus = (int)json["hunting_status"];
                }else{
                    App.core.huntingStatus = 0;
                }
                callback(App.core.gardenObjectVOs, ap);
            }, null, null, isShowModal: true, isShowImage: true, showTips: showTips);
        }

        /// <summary>
        /// The response body is ignored, and only the callback is fired once the post returns.
        /// </summary>
        public void Save(Action callback, Boolean showTips = false){
            var data = new JsonData();
            data["garden_objects"] = BuildGardenObjectVOsParams().ToJsonData();
            loader.PostJSON("/api/gardens.json", data, json => {
                callback();
            }, isShowModal: true, isShowImage: true, showTips: showTips);
        }

        /// <summary>
        /// Unlike Load, the returned ap is written straight to App.core.playerVO.ap. isShowModal is
        /// false here, unlike the other garden calls.
        /// </summary>
        public void ReceiveGardenAp(Action callback){
            loader.PostJSON("/api/gardens/receive_garden_ap.json", null, json => {
                App.core.playerVO.ap = (int)json["ap"];
                callback();
            }, isShowModal: false, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// player_id defaults to -1 and is sent as the string "-1". Units, garden objects and the
        /// player are built from the response and passed only to the callback, which may be null.
        /// </summary>
        public void LoadOtherGardenInfo(int player_id = -1, Action<List<GardenObjectVO>, List<UnitVO>, PlayerVOBase> callback = null){
            var data = new Dictionary<string, string>();
            data["player_id"] = player_id.ToString();
            loader.GetJSON("/api/gardens/other_garden_info.json", data, json => {
                var units_json_data = json["units"];
                var units = new List<UnitVO>();
                for(int i = 0; i < units_json_data.Count; i++){
                    units.Add(BuildOrUpdateUnitVO(units_json_data[i]));
                }
                var vos = BuildVOs<GardenObjectVO>(json["garden_objects"]);
                var playerVOBase = BuildPlayerVOBase(json["player"]);
                if (callback != null){
                    callback(vos, units, playerVOBase);
                }
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Builds one JSON object per entry of App.core.gardenObjectVOs, in list order. Coordinates
        /// are shifted on the way out: an object at x 100, z 50 is sent as position_x 70 and
        /// position_z 80, while y goes unchanged.
        /// </summary>
        private List<JsonData> BuildGardenObjectVOsParams(){
            var params_list = new List<JsonData>();
            foreach(var gardenObjectVO in App.core.gardenObjectVOs){
                var params_data = new JsonData();
                params_data["item_code"] = gardenObjectVO.item_code;
                params_data["inversed"] = gardenObjectVO.inversed;
                params_data["position_x"] = gardenObjectVO.position_x - 30; // 30を削除するのは暫定：サーバー側に震源地が30ずれていたので
                params_data["position_y"] = gardenObjectVO.position_y;
                params_data["position_z"] = gardenObjectVO.position_z + 30; // 30を追加するのは暫定：サーバー側に震源地が30ずれていたので
                params_list.Add(params_data);
            }
            return params_list;
        }
             
    }
}
