/*
 * Loads presents from the present box and receives them. The full box list is kept in
 * App.core.presentVOs, while the received-history list is only handed to the caller. Both receive
 * paths refresh the inventory and copy the returned rank experience fields onto App.core.playerVO.
 * They report a rank-up by comparing the returned rank with the stored one, and the stored rank is
 * not itself updated here.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;

namespace Jalriren.Proxy
{
    public class PresentBoxProxy : BaseProxy
    {
        public PresentBoxProxy() { }

        public void UpdatePresentBox(System.Action callback)
        {
            loader.GetJSON("/api/present_boxes.json", null, json => {
                App.core.presentVOs = BuildPresentVOs(json);
                callback();
            });
        }

        public void UpdateReceivedPresentList(System.Action<List<PresentVO>> callback)
        {
            loader.GetJSON("/api/present_boxes/received_list.json", null, json => {
                var vos = BuildPresentVOs(json);
                callback(vos);
            });
        }

        public void ReceivePresent(PresentVO vo, System.Action<bool> callback)
        {
            var url = "/api/present_boxes/" + vo.id + "/receive.json";
            // All state changes happen only after the inventory reload finishes. The present is
            // removed from the box with List.Remove, which does nothing if the present is no
            // longer there.
            loader.PostJSON(url, null, json => {
                App.proxy.inventoryProxy.LoadInventory(() => {
                    App.core.presentVOs.Remove(vo);

                    App.core.playerVO.rank_exp = (int)json["rank_exp"];
                    App.core.playerVO.current_rank_exp = (int)json["current_rank_exp"];
                    App.core.playerVO.next_rank_up_exp = (int)json["next_rank_up_exp"];

                    // For example, a stored rank of 12 and a returned rank of 13 reports true.
                    var rankUped = (int)json["rank"] != App.core.playerVO.rank;
                    callback(rankUped);
                });
            });
        }

        public void ReceiveAllPresent(System.Action<List<PresentVO>, bool> callback)
        {
            var url = "/api/present_boxes/receive_all.json";
            // Here the box list and rank fields are updated before the inventory reload, and the
            // caller receives the list returned under "present_boxes".
            loader.PostJSON(url, null, json => {
                var vos = BuildPresentVOs(json["present_boxes"]);
                App.core.presentVOs = vos;
                App.core.playerVO.rank_exp = (int)json["rank_exp"];
                App.core.playerVO.current_rank_exp = (int)json["current_rank_exp"];
                App.core.playerVO.next_rank_up_exp = (int)json["next_rank_up_exp"];
                var rankUped = (int)json["rank"] != App.core.playerVO.rank;

                App.proxy.inventoryProxy.LoadInventory(() => {
                    callback(vos, rankUped);
                });
            });
        }

        PresentVO BuildPresentVO(JsonData json)
        {
            var vo = new PresentVO();
            json2vo(vo, json);

            var item = new ItemVO();
            // The item carries only its code, taken from attach_code; other ItemVO fields keep
            // their defaults.
            item.item_code = vo.attach_code;
            vo.itemVO = item;

            return vo;
        }

        List<PresentVO> BuildPresentVOs(JsonData json)
        {
            var vos = new List<PresentVO>();
            for (int i = 0; i < json.Count; i++) {
                PresentVO my_vo = BuildPresentVO(json[i]);
                vos.Add(my_vo);
            }

            return vos;
        }
    }
}
