/*
 * Records battle totals per unit. Each sum dictionary is paired with a count dictionary, and both
 * are read with the same unit ID.
 */
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// バトル実績。キーはユニットID、値は与ダメージ・被ダメージ・回復量の合計と回数。
	/// </summary>
	public class AchievementVO
	{
		public Dictionary<int, int> takeDamages;
		public Dictionary<int, int> takeDamagesCount;
		public Dictionary<int, int> giveDamages;
		public Dictionary<int, int> giveDamagesCount;
		public Dictionary<int, int> heal;
		public Dictionary<int, int> healCount;
	}
}
