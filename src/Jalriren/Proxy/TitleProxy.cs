/*
 * Sends the server calls for player titles: fetching the title list, and setting or clearing the
 * equipped title. Each call goes through the shared loader. In the completion callback, set and
 * remove first update the equipped title code in App.core.playerVO and then invoke the optional
 * caller callback. Fetched JSON is turned into TitleVO objects, and each condition's achievement
 * time is kept as a raw string.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using System.Collections.Generic;

namespace Jalriren.Proxy
{
    public class TitleProxy : BaseProxy
    {
        public void ConfilmTitle(Action<List<TitleVO>> callback)
        {
            loader.GetJSON(
                "/api/titles.json",
                null,
                (json) =>
                {
                    // Titles keep the response order; an empty response array gives the callback
                    // an empty list.
                    var titles = new List<TitleVO>();
                    for (var i = 0; i < json.Count; i++)
                    {
                        var title = new TitleVO();
                        title = BuildTitleVO(json[i]);
                        titles.Add(title);
                    }
                    if (callback != null)
                    {
                        callback(titles);
                    }
                });
        }

        public void SetTitle(int titleCode, Action callback)
        {
            var args = new LitJson.JsonData();
            args["title_code"] = titleCode;
            loader.PostJSON("/api/titles/set.json", args, (json) =>
                {
                    // Local player state changes only after the server responds, so anything
                    // reading setting_title_code from the callback sees the new code.
                    Core.App.core.playerVO.setting_title_code = titleCode;
                    if(callback != null)
                    {
                        callback();
                    }
                });
        }

        public void RemoveTitle(Action callback)
        {
            var args = new LitJson.JsonData();
            // Removal is sent to the same endpoint as title code -1, while the local player state
            // is set to 0 on success.
            args["title_code"] = -1;
            loader.PostJSON("/api/titles/set.json", args, (json) =>
            {
                Core.App.core.playerVO.setting_title_code = 0;
                if(callback != null)
                {
                    callback();
                }
            });
        }

        private TitleVO BuildTitleVO(LitJson.JsonData json)
        {
            var titleVO = new TitleVO();
            json2vo(titleVO, json);

            titleVO.conditions = new List<TitleConditionVO>();
            
            for (var i = 0; i < json["conditions"].Count; i++)
            {
                var condition = new TitleConditionVO();
                var conditionJson = json["conditions"][i];
                json2vo(condition,conditionJson);
                // achieved_atがnullの場合はLITJsonの対象外なので、
                // LITJsonに任せる
                if (conditionJson.Keys.Contains("achieved_at") &&
                   conditionJson["achieved_at"] != null)
                {
                    // Only a present, non-null achieved_at is copied here; TitleConditionVO treats
                    // a null or empty string as not achieved and parses it to get the achievement
                    // time.
                    condition.achieved_at_str = (string)conditionJson["achieved_at"];
                }

                titleVO.conditions.Add(condition);
            }
            return titleVO;
        }
    }
}
