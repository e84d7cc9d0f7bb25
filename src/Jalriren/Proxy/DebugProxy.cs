/*
 * Sends debug requests: moving the player to the field position held in StartUp, switching home
 * status, and posting a log line with scene name and memory use.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using Jalriren.Core;

namespace Jalriren.Proxy
{
    public class DebugProxy : BaseProxy
    {
        public DebugProxy(){}

        public void Migrate(System.Action callback = null)
        {
            var data = new JsonData();
            data["player_id"] = App.core.playerVO.id;
            data["field_id"] = StartUp.field_id;
            data["x"] = StartUp.field_x;
            data["y"] = StartUp.field_y;
            // no_redirect goes out with both field migration and home-status switching, in JSON
            // and query form respectively.
            data["no_redirect"] = true;
            loader.PostJSON("/debug/fields/migrate.json", data, (json) => {
                if(callback != null) callback();
            });
        }

        public void SwitchHomeStatus(System.Action<JsonData> callback = null)
        {
            var data = new Dictionary<string,string>();
            data["no_redirect"] = "true";
            loader.GetJSON("/debug/players/switch_home_status", data, (json) => {
                if(callback != null) callback(json);
            });
        }

        public void CreateDebugLog(string message, string sceneName, System.Action callback = null){

            var data = new JsonData();
            data["player_id"] = App.core.playerVO.id;
            data["message"] = message;
            data["scene_name"] = sceneName;//場面遷移前に保持したシーン名
            // Memory is sent as text "used / total MB". The used heap in bytes is integer-divided
            // to whole MB, so 157,286,400 bytes gives 150, while SystemInfo.systemMemorySize is
            // already in MB.
            data["memory"] = UnityEngine.Profiling.Profiler.usedHeapSizeLong / (1024 * 1024) + " / " + SystemInfo.systemMemorySize + " MB";

            loader.PostJSON("/api/debug_logs/create_log.json", data, (json) => {
                if(callback != null) callback();
            },null,false,null,false,false,false);
        }
    }
}
