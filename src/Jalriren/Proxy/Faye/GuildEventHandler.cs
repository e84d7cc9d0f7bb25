/*
 * Applies guild-hunt push updates to the hunt screen when one is open. The payload's command_type
 * picks the update. Each case reads hunting_group_code and acts only if it matches the open
 * screen's huntingVO, so messages for other groups, or arriving while no screen is open, are
 * dropped rather than queued. The three update cases also skip messages whose operator_id equals
 * the local player's id; new_hunting_message adds the message whoever sent it.
 */
using UnityEngine;
using LitJson;

using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO; 

namespace Jalriren.Proxy.Faye
{
    public class GuildEventHandler
    {
        public GuildEventHandler(string eventName, JsonData json)
		{
            HandleGuildEvent(json);
        }
        
        /// <summary> ギルドハントイベントをハンドルする </summary>
		private void HandleGuildEvent(JsonData json)
		{
			if (!json.Keys.Contains("data")) {
				Utils.Log ("not contain data.");
				return;
			}
			JsonData data = json["data"];
			
			// A message without command_type is logged and dropped.
			if (!data.Keys.Contains("command_type")) {
				Utils.Log ("not contain command_type.");
				return;
			}
			string commandType = (string)data["command_type"];
			
			switch (commandType) {
			case "update_hunging_item":
				{
					// These three fields are cast without key checks, so they must be present as
					// integers.
					int huntingGroupCode = (int)data["hunting_group_code"];
					int operatorId = (int)data["operator_id"];
					int itemNum = (int)data["item_num"];
					// ナビ画面表示しているとき
					if (App.core.currentGuildHuntScreen != null) {
						// ナビ画面表示しているギルドと同じかつ操作者が自分ではない時
						if (App.core.currentGuildHuntScreen.huntingVO.hunting_group_code == huntingGroupCode &&
							operatorId != App.core.playerVO.id){
							App.core.currentGuildHuntScreen.guildHuntSupplyModule.UpdateSupplyNum(itemNum);
						}
					}
				}
				break;
			case "update_hunting_enemy":
				{
					int huntingGroupCode = (int)data["hunting_group_code"];
					int operatorId = (int)data["operator_id"];
					int enemyHp = (int)data["enemy_hp"];
					// Barrier HP is optional: a missing or null value leaves 0, and that 0 is what
					// UpdateCurrentEnemyStatus receives.
					int enemyBarrierHp = 0;
					if (data.Keys.Contains("enemy_barrier_hp") && data["enemy_barrier_hp"] != null) {
						enemyBarrierHp = (int)data["enemy_barrier_hp"];
					}
					// ナビ画面表示しているとき
					if (App.core.currentGuildHuntScreen != null) {
						// ナビ画面表示しているギルドと同じかつ操作者が自分ではない時
						if (App.core.currentGuildHuntScreen.huntingVO.hunting_group_code == huntingGroupCode &&
							operatorId != App.core.playerVO.id){
							App.core.currentGuildHuntScreen.guildHuntEnemyModule.UpdateCurrentEnemyStatus(enemyHp, enemyBarrierHp);
						}
					}
				}
				break;
			case "update_hunging_status":
				{
					int huntingGroupCode = (int)data["hunting_group_code"];
					int operatorId = (int)data["operator_id"];
					// ナビ画面表示しているとき
					if (App.core.currentGuildHuntScreen != null) {
						// ナビ画面表示しているギルドと同じかつ操作者が自分ではない時
						if (App.core.currentGuildHuntScreen.huntingVO.hunting_group_code == huntingGroupCode &&
							operatorId != App.core.playerVO.id){
							// No values are read from this message; the screen refreshes itself.
							App.core.currentGuildHuntScreen.RefreshScreen ();
						}	
					}
				}
				break;
			case "new_hunting_message":
				{
					int huntingGroupCode = (int)data["hunting_group_code"];
					
					// ナビ画面表示しているとき
					if (App.core.currentGuildHuntScreen != null) {
						if (App.core.currentGuildHuntScreen.huntingVO.hunting_group_code == huntingGroupCode){
							// The message VO is built only after the group matches, so messages
							// for other groups are never built.
							HuntingMessageVO messageVO = App.proxy.huntingProxy.BuildHuntingMessageVO (data);
							App.core.currentGuildHuntScreen.AddMessage(messageVO);
						}	
					}
				}
				break;
			// Unknown command types are ignored without logging, unlike a missing command_type.
			default:
				break;
			}

		}
	}
}
