/*
 * Wraps three server calls for the event and keeps the local item list in App.core.items in step
 * with each reply. GetAffectionNum only reads a total count and passes it on. Delivery and
 * GetReward post to the server and, on success, merge the returned reward_item into the item list
 * through UpdateSpiritMedal. Delivery also lowers the local VOTE_TIKET item count, and GetReward
 * advances playerVO.vote_event_status by one.
 */
using Jalriren.Core;
using LitJson;
using System;
using Jalriren.VO;

namespace Jalriren.Proxy
{
    public class TanabataProxy : BaseProxy
    {
        public void GetAffectionNum(Action<int> callback)
        {
            loader.GetJSON("/api/inventories/total_affection_count.json", null, (json) =>
            {
                // The count field is cast straight to int and handed to the callback; nothing is
                // stored locally.
                callback((int)json["count"]);
            }, null, null, true, true, false);
        }

        public void Delivery(int amount, Action<int> callback = null)
        {
            JsonData jd = new JsonData();
            jd["amount"] = amount;
            loader.PostJSON("/api/vote_rankings/delivery_affection.json", jd, (json) =>
            {
                // 提供分を減らす
                App.core.items.Find(a => a.master.kind == (int)ItemMasterVO.ITEM_KIND.VOTE_TIKET).num -= amount;
                // Runs after the local VOTE_TIKET count has dropped by amount; the callback
                // receives the number of reward items granted, as returned by UpdateSpiritMedal.
                int num = UpdateSpiritMedal(json["reward_item"]);
                if (callback != null)
                {
                    callback(num);
                }
            }, null, false, null, true, true, false);
        }

        public void GetReward( Action callback = null )
        {
            JsonData jd = new JsonData();
            // Asks for the enemy after the current progress step, so status 2 sends level 3; the
            // local status rises only once the server replies.
            jd[ "enemy_level" ] = App.core.playerVO.vote_event_status + 1;

            loader.PostJSON( "/api/vote_rankings/defeat_enemy.json", jd, ( json ) =>
            {
                UpdateSpiritMedal( json[ "reward_item" ] );
                App.core.playerVO.vote_event_status++;
                if( callback != null )
                {
                    callback();
                }
            }, null, false, null, true, true, false );
        }

        /// <summary>
        /// jsonからアイテム情報を更新する（黄金精霊勲章）
        /// </summary>
        /// <param name="json">jsonデータ</param>
        /// <returns>受取数</returns>
        public int UpdateSpiritMedal(JsonData json)
        {
            // Adds the received count to an existing entry with the same item_code, or appends the
            // built item when none exists. The return value is the received count, not the new
            // total.
            var rewardItem = BuildItemVO(json);

            ItemVO itemVO = App.core.items.Find(a => a.item_code == rewardItem.item_code);
            if (itemVO != null)
            {
                itemVO.num += rewardItem.num;
            }
            else
            {
                App.core.items.Add(rewardItem);
            }
            return rewardItem.num;
        }
    }
}
