/*
 * Posts a vote for one unit code and, after the server replies, subtracts the amount from the
 * local ticket item before calling back.
 */
using System;

using Jalriren.Core;
using Jalriren.VO;
using LitJson;

namespace Jalriren.Proxy {

	public class ShikihimeVoteProxy : BaseProxy {


        public void Vote(int unit_code, int amount, Action callback) {
            JsonData jsonValue = new JsonData();

            jsonValue["kind_code"] = unit_code;
            jsonValue["amount"] = amount;

            loader.PostJSON("/api/vote_rankings/vote_shikihime_award.json", jsonValue, (json) => {
                // 90203 equals ShikihimeVoteDecideWindow.TICKET_CODE, so the deducted count is the
                // vote ticket.
                var vote = App.core.items.Find(a => a.master.code== 90203);
                vote.num -= amount;

                callback();
            });
        }
    }
}
