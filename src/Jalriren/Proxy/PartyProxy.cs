/*
 * Sends party edits and recommendation requests to the server. Recommended parties are parsed by
 * PlayerProxy.BuildPartyVOs, so their unit lists drop entries whose unit_id is 0.
 */
using System;
using System.Collections.Generic;
using LitJson;

using Jalriren.VO;
using Jalriren.Core;
using Jalriren.Util;

namespace Jalriren.Proxy
{
    public class PartyProxy : BaseProxy
    {
        public PartyProxy() { }

        public void UpdateParty(PartyVO partyVO, Action callback, AppLoader.ErrorCallback errorCallBack = null)
        {
            var p = new JsonData();
            p["kind"] = partyVO.kind;
            p["index"] = partyVO.index;
            p["unit_ids"] = partyVO.unitIds.ToJsonData();
            // The party index goes both in the request body and in the URL path, e.g. index 3
            // posts to /api/parties/3.json. The callback only signals success.
            loader.PostJSON("/api/parties/" + partyVO.index + ".json", p, json => {
                if (callback != null) callback();
            }, errorCallBack);
        }

        public void Recommend(int kind, int kind_code, Action<List<PartyVO>> callback, AppLoader.ErrorCallback errorCallBack = null)
        {
            var p = new JsonData();
            p["kind"] = kind;
            p["kind_code"] = kind_code;
            loader.PostJSON("/api/parties/recommend.json", p, json => {
                var vos = App.proxy.playerProxy.BuildPartyVOs(json);
                if (callback != null) callback(vos);
            }
            , errorCallBack);
        }
    }
}
