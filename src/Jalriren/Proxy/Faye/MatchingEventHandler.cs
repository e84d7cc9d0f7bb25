/*
 * Applies one pushed matching message to the shared state on App.core; the constructor does all
 * the work, so creating an instance is the whole call. A message is dropped before dispatch if it
 * has no data object, if its required_rank is above the player's rank, or if it has no
 * command_type. On the list channel, rooms in currentMatchingList are added, removed or refreshed,
 * and then UpdateExistenceMatchingList runs. On the info channel, the current room's status,
 * raidPlayers and member_count change, or the data goes to battleProxy. Callers learn of changes
 * only through the three optional callbacks.
 */
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;
using System;
using System.Linq;

namespace Jalriren.Proxy.Faye
{
	public class MatchingEventHandler
	{
		/// <summary>
		/// Channel names that eventName is compared against, to choose between the room-list branch
		/// and the current-room branch.
		/// </summary>
		public const string MATCHING_LIST_EVENT = "matchingListCh";
		public const string MATCHING_INFO_EVENT = "matchingInfoCh";
		
		public MatchingEventHandler(string eventName, JsonData json, Action onUpdateMember, Action onRoomCountChange, Action<int, string> onStampReceive)
		{
			HandleMatchingEvent(eventName, json, onUpdateMember, onRoomCountChange, onStampReceive);
		}

		private void HandleMatchingEvent(string eventName, JsonData json, Action onUpdateMember, Action onRoomCountChange, Action<int, string> onStampReceive)
		{
			if (!json.Keys.Contains("data"))
			{
				Utils.Log("not contain data.");
				return;
			}
			var data = json["data"];
			
			// Rank-gated rooms are skipped without a log: a player of rank 5 never sees a message
			// whose required_rank is 6, while messages without the key pass through.
			if (
				data.Keys.Contains("required_rank") &&
				(int)data["required_rank"] > App.core.playerVO.rank
			)
			{
				return;
			}

			if (!data.Keys.Contains("command_type"))
			{
				Utils.Log("not contain command_type.");
				return;
			}
			var commandType = (string)data["command_type"];
			var currentMatchingVO = App.core.currentMatchingVO;
			
			switch (eventName)
			{
				case MATCHING_LIST_EVENT:
					switch (commandType)
					{
						case "new":
							Utils.Log("command_type: new");
							var newVO = BaseProxy.BuildMatchingVO(data);
							
							// 新規の募集内容に一致する要素が、リスト中に存在しない時
							if (App.core.currentMatchingList.Count(vo => vo.id == newVO.id) == 0)
							{
								// 自身が建てた部屋の場合、追加は行わない
								if (newVO.owner_id != App.core.playerVO.id)
								{
									// The id and owner checks above keep each room id in the list
									// at most once, and onRoomCountChange fires only when an item
									// was actually added.
									App.core.currentMatchingList.Add(newVO);
									onRoomCountChange?.Invoke();
								}
							}
							break;
						case "delete":
							Utils.Log("command_type: delete");
							var delete_id = (int)data["matching_id"];
							
							// 削除対象に一致する要素が、リスト中に存在する時
							if (App.core.currentMatchingList.Count(vo => vo.id == delete_id) > 0)
							{
								// Only the first entry with that id is removed, which is enough
								// while the list holds one entry per id.
								App.core.currentMatchingList.Remove(
									App.core.currentMatchingList.FirstOrDefault(vo => vo.id == delete_id)
								);
								onRoomCountChange?.Invoke();
							}
							break;
						case "update_member":
							Utils.Log("command_type: update_member");
							var matching_id = (int)data["matching_id"];
							for (var i = 0; i < App.core.currentMatchingList.Count; i++)
							{
								if (App.core.currentMatchingList[i].id == matching_id)
								{
									// The update applies only when the stored published_time is
									// not later than the incoming one, so a late older message is
									// ignored: stored 12.5 with incoming 12.0 leaves the entry as
									// it is, while equal times still apply.
									if(App.core.currentMatchingList[i].published_time <= float.Parse(data["published_time"].ToString()))
									{
										App.core.currentMatchingList[i].member_count = (int)data["member_count"];
										App.core.currentMatchingList[i].published_time  = float.Parse(data["published_time"].ToString());
										App.core.currentMatchingList[i].has_sword_unit  = (bool)data["has_sword_unit"];
										onUpdateMember?.Invoke();
									}
									// Leaves the loop at the first entry with a matching id,
									// whether or not the update applied.
									break;
								}
							}
							break;
						default:
							Utils.LogError("handleMatchingListEvent, not implemented: " + commandType);
							break;
					}
					// Runs after every list-channel command, unknown ones included, but never for
					// info-channel messages.
					App.core.UpdateExistenceMatchingList();
					break;

				case MATCHING_INFO_EVENT:
					switch (commandType)
					{
						case "scene_load_info":
							Utils.Log("command_type: scene_load_info");
							// The callback loads the raid scene only for a non-owner: it stops if
							// there is no current battle, if this player owns it, or if no raid
							// battle object exists.
							App.proxy.battleProxy.ParseBattleStart(data["info"], (mode) =>
							{
								if (App.core.currentBattleVO == null) return;
								if (App.core.currentBattleVO.owner_id == App.core.playerVO.id) return;
								if (App.core.currentRaidBattle == null) return;

								App.core.currentRaidBattle.TryLoadScene();
							}, false, true);
							break;
						case "battle_started":
							Utils.Log("command_type: battle_started");
							if (currentMatchingVO != null)
							{
								currentMatchingVO.status.Value = MatchingVO.STATUS.BATTLING;
							}
							if (App.core.currentRaidBattle != null)
							{
								App.core.currentRaidBattle.isBattleStarted = true;
							}
							break;
						case "join_completed":
							Utils.Log("command_type: battle_started");
							break;
						case "join":
							Utils.Log("command_type: join");
							var raidPlayerVO = new RaidPlayerVO();
							var playerVO = App.proxy.playerProxy.BuildPlayerVO(data["player"]);
							var unitDatas = data["units"];
							if (data.Keys.Contains("ghost")) raidPlayerVO.ghost = (bool)data["ghost"];
						
							// A join is recorded only while a room is current and the player id is
							// not already in raidPlayers, so a repeated join neither duplicates
							// the roster nor raises member_count twice.
							if (currentMatchingVO != null && currentMatchingVO.raidPlayers.Count(vo => vo.playerVO.id == playerVO.id) < 1)
							{

								raidPlayerVO.playerVO = playerVO;
								// Each element of units becomes a new UnitVO filled by json2vo,
								// kept in the order sent.
								for (var i = 0; i < unitDatas.Count; i++)
								{
									var unitVO = new UnitVO();
									BaseProxy.json2vo(unitVO, unitDatas[i]);
									raidPlayerVO.partyUnitVOs.Add(unitVO);
								}
								currentMatchingVO.raidPlayers.Add(raidPlayerVO);
								currentMatchingVO.member_count++;
							}
							break;
						case "leave":
							Utils.Log("command_type: leave");
							if (currentMatchingVO != null)
							{
								var leaved_player_id = (int)data["player_id"];
								var leaved_player = currentMatchingVO.raidPlayers.FirstOrDefault(vo => vo.playerVO.id == leaved_player_id);

								if (leaved_player != null)
								{
									currentMatchingVO.raidPlayers.Remove(leaved_player);
								}
								// member_count drops by one whether or not the leaving player was
								// found in raidPlayers.
								currentMatchingVO.member_count--;
							}
							break;
						case "quit":
							Utils.Log("command_type: quit");
							if (currentMatchingVO != null)
							{
								currentMatchingVO.status.Value = MatchingVO.STATUS.QUIT;
							}
							break;
						case "kick":
							Utils.Log("command_type: kick");
							if (currentMatchingVO != null)
							{
								var kicked_player_id = (int)data["player_id"];
						
								// When the kicked id is this player's own, only the status
								// changes, and the roster and count are left as they are.
								if (App.core.playerVO.id == kicked_player_id) // kick
								{
									currentMatchingVO.status.Value = MatchingVO.STATUS.KICKED;
								}
								else
								{
									var kicked_player = currentMatchingVO.raidPlayers.FirstOrDefault(vo => vo.playerVO.id == kicked_player_id);

									if (kicked_player != null)
									{
										currentMatchingVO.raidPlayers.Remove(kicked_player);
									}
									currentMatchingVO.member_count--;
								}
							}
							break;
						case "ready":
							Utils.Log("command_type: ready");
							if (currentMatchingVO != null)
							{
								currentMatchingVO.status.Value = MatchingVO.STATUS.READY;
							}
							break;
						case "stamp":
							Utils.Log("command_type: stamp");
							if (App.core.currentMatchingVO != null)
							{
								var player_id = (int)data["player_id"];
								var stamp_name = (string)data["stamp_name"];
								// Stamps are only forwarded to the caller while a room is current;
								// nothing is stored here.
								onStampReceive?.Invoke(player_id, stamp_name);
							}
							break;
						default:
							Utils.LogError("handleMatchingInfoEvent, not implemented: " + commandType);
							break;
					}
					break;

				default:
					Utils.LogError("FayeProxy.handleMatchingEvent error, illigal eventName");
					break;
			}
		}
	}
}
