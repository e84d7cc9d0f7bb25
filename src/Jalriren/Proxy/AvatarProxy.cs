/*
 * Avatar and ability server calls. Each call posts through the inherited loader and, on success,
 * updates the matching cached objects in App.core before running the callback. SetAbilities writes
 * the new codes onto the cached unit. SetAvatar and ResetAvatar refresh the unit from the
 * response, and ResetAvatar also sets its avatar_id to 0. AddDropBonus refreshes the unit when the
 * response includes one and replaces the avatar in the player's list.
 */
using System.Collections.Generic;
using LitJson;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;



namespace Jalriren.Proxy {
	public class AvatarProxy : BaseProxy {
		public AvatarProxy() { }

		public void SetAbilities(int unit_id, List<int> active_ability_codes, System.Action callback, AppLoader.ErrorCallback errorCallback = null) {
			JsonData json = new JsonData();
			json["unit_id"] = unit_id;
			json["active_ability_codes"] = active_ability_codes.ToJsonData();

			loader.PostJSON("/api/avatars/active_abilities.json", json, delegate (JsonData __json) {
				// The unit with unit_id must already be in App.core.unitVOs; Find returns null
				// otherwise.
				UnitVO unitVO = App.core.unitVOs.Find((UnitVO a) => a.id == unit_id);
				unitVO.active_ability_codes = active_ability_codes;
				// _active_abilities is reset to null together with the new codes.
				unitVO._active_abilities = null;
				callback();
			}, errorCallback);
		}

		public void SetAvatar(int unit_id, int avatar_id, System.Action callback, AppLoader.ErrorCallback errorCallback = null) {
			JsonData json = new JsonData();
			json["unit_id"] = unit_id;

			loader.PostJSON("/api/avatars/" + avatar_id + "/equip", json, delegate (JsonData _json) {
				UpdateUnitVO(_json);
                callback();
			}, errorCallback);
		}

		public void ResetAvatar(int unit_id, System.Action callback, AppLoader.ErrorCallback errorCallback = null) {
			JsonData json = new JsonData();
			json["unit_id"] = unit_id;

			loader.PostJSON("/api/avatars/unequip", json, delegate (JsonData _json) {
				UnitVO unitVO = UpdateUnitVO(_json);
				unitVO.avatar_id = 0;
				callback();
			}, errorCallback);
		}

		public void AddDropBonus(int avatar_id, System.Action<AvatarVO> callback) {
			JsonData json = new JsonData();

			loader.PostJSON("/api/avatars/" + avatar_id + "/add_bonus", json, delegate (JsonData _json) {
        // The response may come without a unit, and the unit is refreshed only when one is
        // present.
        if( _json["unit"] != null ){
          UnitVO unitVO = UpdateUnitVO(_json["unit"]);
        }


				AvatarVO updatedAvatarVO = BuildAvatarVO(_json["avatar"]);
				// The avatar must already be in playerVO.avatars. FindIndex returns -1 otherwise,
				// and the indexer below throws.
				int index = App.core.playerVO.avatars.FindIndex((AvatarVO a) => a.id == updatedAvatarVO.id);
				App.core.playerVO.avatars[index] = updatedAvatarVO;

				callback(updatedAvatarVO);
			});
		}
	}
}
