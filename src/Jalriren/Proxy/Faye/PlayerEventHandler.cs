/*
 * Applies one pushed player message, chosen by data.command, to App.core.playerVO,
 * App.core.badgeVO or App.core.unitVOs; the constructor does all the work. Most commands
 * add-or-replace or delete by key: charRegions by region_code, keyRings and emblems by id, and
 * avatars by appearance_code. update_block only appends. Messages without data or command are
 * logged and dropped, and unknown commands are logged as errors.
 */
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using LitJson;
using System.Linq;

namespace Jalriren.Proxy.Faye
{
	public class PlayerEventHandler
	{
		public PlayerEventHandler(JsonData json)
		{
			HandlePlayerEvent(json);
		}

		private void HandlePlayerEvent(JsonData json)
		{
			if (!json.Keys.Contains("data"))
			{
				Utils.Log("not contain data.");
				return;
			}
			var data = json["data"];
		
			if (!data.Keys.Contains("command"))
			{
				Utils.Log("not contain command.");
				return;
			}
			var command = (string)data["command"];
			
			switch (command)
			{
				case "update_region":
					var newRegionVO = App.proxy.gameProxy.BuildRegionVO(data["info"]);

					// PlayerInfoに同じキーがあればUpdate
					if (App.core.playerVO.charRegions.Exists(a => a.region_code == newRegionVO.region_code))
					{
						var removeVO = App.core.playerVO.charRegions.FirstOrDefault(a => a.region_code == newRegionVO.region_code);
						App.core.playerVO.charRegions.Remove(removeVO);
					}
					
					// Removing and then appending leaves one region per region_code, but the
					// updated region moves to the end of the list.
					App.core.playerVO.charRegions.Add(newRegionVO);
				
					break;
				case "update_badge":
					App.core.badgeVO.UpdateBy(data["info"]);
					break;
				case "update_key_ring":
					var updateKeyRingVO = App.proxy.playerProxy.BuildKeyRingVO(data["info"]);
				
					// モデルに同じユーザがいれば挿げ替え
					var member = App.core.playerVO.keyRings.FirstOrDefault(a => a.id == updateKeyRingVO.id);
					// Replacing at the found index keeps the key ring's position in the list.
					if (member != null) App.core.playerVO.keyRings[App.core.playerVO.keyRings.IndexOf(member)] = updateKeyRingVO;
					else App.core.playerVO.keyRings.Add(updateKeyRingVO);
				
					break;
				case "destroy_key_ring":
					var deleteKeyRingId = (int)data["info"]["id"];
				
					// モデルに同じユーザがいれば削除
					var removeKeyRingVO = App.core.playerVO.keyRings.FirstOrDefault(a => a.id == deleteKeyRingId);
					if (removeKeyRingVO != null) App.core.playerVO.keyRings.Remove(removeKeyRingVO);
					break;

				case "update_avatar":
					if (data["info"].Keys.Contains("avatar"))
					{
						var updateAvatarVO = App.proxy.avatarProxy.BuildAvatarVO(data["info"]["avatar"]);
					
						// A result of -1 means the avatar is new, so it is appended without
						// touching any unit.
						var index = App.core.playerVO.avatars.FindIndex(a => a.appearance_code == updateAvatarVO.appearance_code);
						if (index != -1)
						{
							// 送られたバイナリから、UnitVOを更新する
							if (data["info"].Keys.Contains("unit") && data["info"]["unit"] != null)
							{
								var updateUnitVO = App.proxy.unitProxy.UpdateUnitVO(data["info"]["unit"]);
							
								// 戦闘アビリティ更新前のアビリティキャッシュ削除
								updateUnitVO._active_abilities = null;
							}

							// 装備されているユニットを更新
							var unitVO = App.core.unitVOs.FirstOrDefault(a => a.shikihime_code == updateAvatarVO.master.shikihime_code);
							if (unitVO != null)
							{
								// The old avatar's active_ability_code is looked up in the
								// equipped unit before avatars[index] is overwritten further down.
								// For example, if the unit holds codes [A, B] and the old avatar
								// gave B, the new code replaces B at index 1.
								var index2 = unitVO.active_ability_codes.IndexOf(App.core.playerVO.avatars[index].master.active_ability_code);
								if (index2 != -1)
								{
									unitVO.active_ability_codes[index2] = updateAvatarVO.master.active_ability_code;
									// Clearing the cached abilities after the code swap lets them
									// be rebuilt from the new codes.
									unitVO._active_abilities = null;
								}
							}
							
							App.core.playerVO.avatars[index] = updateAvatarVO;
						}
						else
						{
							App.core.playerVO.avatars.Add(updateAvatarVO);
						}
					}
					break;

				case "update_block":
					// ブロックユーザ管理
					var updateBlockVO = App.proxy.playerProxy.BuildVO<BlockVO>(data["info"]);
					// Appended with no check for an existing entry, unlike the other update
					// commands.
					App.core.playerVO.blocked_players.Add(updateBlockVO);
					break;
				case "psn_after_payment":
					// Reloads the whole player through playerProxy instead of patching fields from
					// the message.
					App.proxy.playerProxy.LoadSelf();

					break;

				case "update_emblem":
					var updateEmblemVO = App.proxy.playerProxy.BuildVO<EmblemVO>(data["info"]);
					var activeEmblemVO = App.core.playerVO.emblems.FirstOrDefault(a => a.id == updateEmblemVO.id);
					if (activeEmblemVO != null)
					{
						var index = App.core.playerVO.emblems.IndexOf(activeEmblemVO);
						App.core.playerVO.emblems[index] = updateEmblemVO;
					}
					else
					{
						App.core.playerVO.emblems.Add(updateEmblemVO);
					}
					break;

				case "destroy_emblem":
					var deleteEmblemId = (int)data["info"]["id"];
					var removeEmblemVO = App.core.playerVO.emblems.FirstOrDefault(a => a.id == deleteEmblemId);
					if (removeEmblemVO != null) App.core.playerVO.emblems.Remove(removeEmblemVO);
					break;

				default:
					Utils.LogError("HandlePlayerEvent, not implemented: " + command);
					break;
			}
		}
	}
}
