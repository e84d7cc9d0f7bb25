/*
 * Wraps the unit endpoints: loading the player's units, levelling a unit up with money, and
 * toggling its favorite flag. Each call posts or gets through the shared loader and only changes
 * local state inside the success callback. Local state is the shared unit list and money on
 * Core.App.core, or the passed UnitVO.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;
using UnityEngine;

namespace Jalriren.Proxy
{
    public class UnitProxy : BaseProxy
    {
        public UnitProxy() : base() {}

        public void LoadSelfUnits(Action callback, List<int> ids = null)
        {
            var id = BuildArrayIdParam(ids);
            // An empty id string sends no body at all, so the request is not filtered; for ids [3,
            // 7] it sends ids[] = "3,7".
            Dictionary<string, string> bodyParams = (!id.Equals(string.Empty)) ? new Dictionary<string, string>() {{"ids[]", id}} : null;

            loader.GetJSON("/api/units.json", bodyParams, (json) => {
                UpdateUnitVOs(json);
                callback();
            });
        }

        public void LevelUpWithMoney(UnitVO unitVO, int money, Action<UnitVO> callback, AppLoader.ErrorCallback errorCallback = null)
        {
            JsonData jsonData = new JsonData();
            jsonData["money"] = money;

            loader.PostJSON("/api/units/" + unitVO.id + "/level_up_with_money.json", jsonData, (json) => {

                // BuildOrUpdateUnitVO receives the caller's unitVO along with the reply.
                var unit = BuildOrUpdateUnitVO(json["unit"], unitVO);
                // Money is replaced with the server's total rather than reduced locally, so the
                // client cannot drift from the server balance.
                Core.App.core.playerVO.money = (int)json["money"];

                // Every entry in the shared unit list with the same id is swapped for the
                // refreshed unit, so other screens holding the list see the new level.
                for (var i = 0; i < Core.App.core.unitVOs.Count;i++)
                {
                    var unitVo = Core.App.core.unitVOs[i];
                    if (unitVo.id == unit.id){
                        Core.App.core.unitVOs[i] = unit;
                    }
                }
                callback(unit);
            }, errorCallback);
        }

        public void SetFavorite(UnitVO unitVO, Action callback, AppLoader.ErrorCallback errorCallback = null)
        {
            JsonData jsonData = new JsonData();

            loader.PostJSON("/api/units/" + unitVO.id + "/favorite.json", jsonData, (json) => {

                // The flag on the passed UnitVO changes only after the server accepts; on error it
                // is left as it was.
                unitVO.favorited = true;
                callback();

            }, errorCallback);
        }

        public void SetUnFavorite(UnitVO unitVO, Action callback, AppLoader.ErrorCallback errorCallback = null)
        {
            JsonData jsonData = new JsonData();

            loader.PostJSON("/api/units/" + unitVO.id + "/unfavorite.json", jsonData, (json) => {

                unitVO.favorited = false;
                callback();
            }, errorCallback);
        }

        public string BuildArrayIdParam(List<int> ids)
        {
            var result = string.Empty;
            // Null or empty input returns string.Empty. Otherwise each id gets a trailing comma
            // and the last one is cut off, so [3, 7] builds "3,7," and returns "3,7".
            if (ids != null && ids.Count > 0)
            {
                foreach (var id in ids)
                {
                    result += id + ",";
                }
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }
    }
}
