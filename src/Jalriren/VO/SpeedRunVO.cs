/*
 * A course holding its party size, best time, active mission and enemy group codes, with the time
 * window kept as unparsed strings.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// 百鬼夜行。best_timeはミリ秒、0なら記録なし。
	/// </summary>
	public class SpeedRunVO
	{
		public int code;
		public string name;
		public int party_num;
		public int best_time;
		public string beginning_at_str;
		public string end_at_str;
		public SpeedRunMissionMasterVO current_mission;
		public List<int> enemy_group_codes = new List<int>();
	}
}
