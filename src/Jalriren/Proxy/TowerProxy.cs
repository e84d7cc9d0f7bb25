/*
 * Loads tower lists, enters and resets towers, and posts wall attacks, chest openings and unit
 * revivals, keeping the cached towers and areas in App.core.playerVO in step with each response.
 * EnterTower and ResetEventTower share one rule. When the server's current area is behind the
 * cached one, cached tower areas are purged before the new TowerVO replaces the old one. OpenChest
 * adds its items to the inventory proxy before the callback, and the revive calls ignore the
 * response.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;
using UnityEngine;
using System.Linq;
using Jalriren.SceneController;

namespace Jalriren.Proxy
{
	public class TowerProxy : BaseProxy
	{
		public TowerProxy()
		{
		}
		
		public void Load (Action<List<TowerMasterVO>> callback, bool showTips = false)
		{	
			loader.GetJSON ("/api/towers.json", null, (JsonData json) => {
				List<TowerMasterVO> TowerMasterVOs = new List<TowerMasterVO> ();
				
				// Each array entry becomes a TowerMasterVO through BuildTowerMasterVO, kept in
				// order.
				for (var i = 0; i < json.Count; i++) {
					TowerMasterVO towerMasterVO = BuildTowerMasterVO (json[i]);
					TowerMasterVOs.Add (towerMasterVO);
				}
				callback (TowerMasterVOs);
			}, showTips: showTips);
		}
		
		public void EnterTower (int code, Action<TowerVO> callback)
		{	
			loader.GetJSON ("/api/towers/" + code + ".json", null, (JsonData json) => {
				TowerVO vo = BuildTowerVO (json);
				
				if (App.core.playerVO.towers.Keys.Contains (vo.tower_code)) {
					
					// Progress went backward, for example a cached current area of 1005 against a
					// returned 1001; only then are cached areas purged, so tower-region areas
					// coded 1001 and up are no longer held.
					if (App.core.playerVO.towers [vo.tower_code].current_area_code > vo.current_area_code) {
						
						// Tower regions belonging to this tower.
						var regions = App.core.regionMasterDic.Values.Where (a => a.kind == (int)RegionMasterVO.KIND.TOWER && a.tower_code == vo.tower_code).ToList ();
						App.core.playerVO.areas.RemoveAll (_ => _.master.kind == 3 && regions.FirstOrDefault (r => r.code == _.master.region_code) != null);
						// Then removes every area in a tower region at or past the new current
						// area, whichever tower it belongs to.
						App.core.playerVO.areas.RemoveAll (a => a.master.region_kind == (int)RegionMasterVO.KIND.TOWER && a.area_code >= vo.current_area_code);
						
						App.core.playerVO.UnlockTutorial (116);
					}
					
					// The new TowerVO replaces the cached one whether or not areas were purged.
					App.core.playerVO.towers [vo.tower_code] = vo;
				} else {
					
					App.core.playerVO.towers.Add (vo.tower_code, vo);
				}
				
				callback (vo);
			});
		}
		
		public void AttackWall (int area_code, List<int> ids, Action<AreaVO> callback)
		{
			var param = new JsonData ();
			param ["area_code"] = area_code;
			param ["unit_ids"] = ids.ToJsonData();
			loader.PostJSON ("/api/towers/attack_wall.json", param, (JsonData json) => {
				// The area code comes from the response, and the matching cached area, or null
				// when none exists, is passed to BuildOrUpdateAreaVO.
				var areaVO = BuildOrUpdateAreaVO (json, App.core.playerVO.areas.FirstOrDefault (a => a.area_code == (int)json ["area_code"]));
				// The result is added only if the list doesn't hold it yet, so a newly built area
				// gets cached.
				if (!App.core.playerVO.areas.Contains (areaVO)) {
					App.core.playerVO.areas.Add (areaVO);
				}
				callback (areaVO);
			});
		}
		
		public void OpenChest (int tower_chest_id, Action<List<ItemVO>> callback)
		{
			var param = new JsonData ();
			param ["tower_chest_id"] = tower_chest_id;
			loader.PostJSON ("/api/towers/open_chest.json", param, (JsonData json) => {
				var results = new List<ItemVO> ();
				for (var i = 0; i < json.Count; i++) {
					var vo = new ItemVO ();
					json2vo (vo, json [i]);
					results.Add (vo);
				}
				// Items are credited to the inventory before the callback sees them.
				Jalriren.Core.App.proxy.inventoryProxy.AddItemVOs (results);
				callback (results);
			});
			
		}
		
		public void ReviveUnit (List<int> tower_unit_ids, Action callback)
		{
			var param = new JsonData ();
			// The key is singular but carries the whole id list as a JSON array.
			param ["tower_unit_id"] = tower_unit_ids.ToJsonData ();
			loader.PostJSON ("/api/towers/revive_unit.json", param, (JsonData json) => {
				if (callback != null) {
					callback ();
				}
			});
		}
		
		public void ReviveUnitWithItem (List<int> tower_unit_ids, int itemCode, Action callback)
		{
			var param = new JsonData ();
			param ["tower_unit_id"] = tower_unit_ids.ToJsonData ();
			param ["item_code"] = itemCode;
			// Same endpoint as ReviveUnit, with the item code added to the body.
			loader.PostJSON ("/api/towers/revive_unit.json", param, (JsonData json) => {
				if (callback != null) {
					callback ();
				}
			});
		}
		
		public void ResetEventTower (int code, Action<TowerVO> callback)
		{
			var param = new JsonData ();
			param ["code"] = code;
			loader.PostJSON ("/api/towers/reset_event_tower.json", param, (JsonData json) => {
				var vo = BuildTowerVO (json);
				if (App.core.playerVO.towers.Keys.Contains (vo.tower_code)) {
					
					// Same purge as EnterTower, matching regions by code with Select and Contains,
					// but no tutorial is unlocked here.
					if (App.core.playerVO.towers [vo.tower_code].current_area_code > vo.current_area_code) {
						
						var regions = App.core.regionMasterDic.Values.Where (a => a.kind == (int)RegionMasterVO.KIND.TOWER && a.tower_code == vo.tower_code).ToList ();
						App.core.playerVO.areas.RemoveAll (a => a.master.kind == 3 && 
                            regions.Select<RegionMasterVO, int>(region => region.code).Contains(a.master.region_code));
						App.core.playerVO.areas.RemoveAll (a => a.master.region_kind == (int)RegionMasterVO.KIND.TOWER && a.area_code >= vo.current_area_code);
					}
					
					App.core.playerVO.towers [vo.tower_code] = vo;
				} else {
					
					App.core.playerVO.towers.Add (vo.tower_code, vo);
				}
				callback (vo);
			});
		}
		
		public TowerMasterVO BuildTowerMasterVO (JsonData json)
		{
			TowerMasterVO towerMasterVO = new TowerMasterVO ();
			json2vo (towerMasterVO, json);
			// The event flag and dates overwrite json2vo's values only when non-null, and the date
			// strings go through DateTime.Parse.
			if (json ["event"] != null) {
				towerMasterVO.is_event = (bool)json ["event"];
			}
			if (json ["beginning_at"] != null) {
				towerMasterVO.beginning_at = DateTime.Parse (json ["beginning_at"].ToString ());
			}
			if (json ["end_at"] != null) {
				towerMasterVO.end_at = DateTime.Parse (json ["end_at"].ToString ());
			}
			
			return towerMasterVO;
		}
	}
}
