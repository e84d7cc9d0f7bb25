/*
 * Party-formation condition for a SpeedRunVO course: kind chooses the rule, value the required
 * count, and excluded_attributes lists the attributes that cannot be used.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// 百鬼夜行のミッション（編成条件）。kind 3: job_kindの式姫をvalue体以上編成する。
	/// </summary>
	public class SpeedRunMissionMasterVO
	{
		public int kind;
		public int job_kind;
		public int value;
		public List<int> excluded_attributes;	//編成できない属性
	}
}
