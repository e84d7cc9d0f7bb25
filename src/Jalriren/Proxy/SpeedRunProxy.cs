/*
 * Loads the speed-run list and turns each array entry into a SpeedRunVO. Beyond the fields json2vo
 * copies, BuildSpeedRunVO keeps the start and end times as raw strings. It also builds the current
 * mission and the enemy group code list when they are present.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;
using UnityEngine;

namespace Jalriren.Proxy
{
	public class SpeedRunProxy : BaseProxy
	{
		public SpeedRunProxy()
		{
		}
		
		public void LoadSpeedRun (Action<List<SpeedRunVO>> callback = null)
		{	
			loader.GetJSON ("/api/speed_runs.json", null, (JsonData json) => {
				var speedRunVOs = BuildSpeedRunVOs(json);
				if (callback != null) {
				    callback(speedRunVOs);
				}
			});
		}
		
		private List<SpeedRunVO> BuildSpeedRunVOs (JsonData json)
		{
			var results = new List<SpeedRunVO> ();
			for (var i = 0; i < json.Count; i++) {
				results.Add (BuildSpeedRunVO (json [i]));
			}
			return results;
		}
		
		private SpeedRunVO BuildSpeedRunVO (JsonData json)
		{
			var vo = new SpeedRunVO ();
			json2vo (vo, json);
			
			// Each optional key is read only when present, so missing keys leave the object's
			// defaults.
			if (json.Keys.Contains ("beginning_at")) {
				vo.beginning_at_str = (string)json ["beginning_at"];
			}
			if (json.Keys.Contains ("end_at")) {
				vo.end_at_str = (string)json ["end_at"];
			}
			
			if (json.Keys.Contains ("current_mission")) {
				vo.current_mission = BuildSpeedRunMissionMasterVO (json ["current_mission"]);
			}
			if (json.Keys.Contains ("enemy_group_codes")) {
				for (var i = 0; i < json["enemy_group_codes"].Count; i++) {
					// Codes are appended to the existing list in array order.
					vo.enemy_group_codes.Add ((int)json ["enemy_group_codes"] [i]);
				}
			}
			return vo;
		}
	}
}
