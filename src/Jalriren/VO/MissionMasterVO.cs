/*
 * Master row for an area mission with three condition texts, where strictly decides whether they
 * must all be met in one battle.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// エリアのミッション。3つの条件文を持つ。
	/// </summary>
	[Serializable]
	public class MissionMasterVO
	{
		public int code;
		public bool strictly;		//true: 3つすべてを1回のバトルで達成する
		public string first_text;
		public string second_text;
		public string last_text;
	}
}
