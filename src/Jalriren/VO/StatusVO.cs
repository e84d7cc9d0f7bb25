/*
 * A set of unit stats with static helpers that add or subtract two sets field by field through one
 * shared Combine routine. Both helpers return a new StatusVO and leave their inputs unchanged.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// ステータスの組（職属性・強化のマスターの行に入っている）。耐性・連撃率は1000分率。
	/// </summary>
	[Serializable]
	public class StatusVO
	{
		public int hp;
		public int mp;
		public int physical_offence;
		public int physical_defence;
		public int magical_offence;
		public int magical_defence;
		public int mind;
		public int agility;
		public int double_ratio;
		public int resistance_attr1;
		public int resistance_attr10;
		public int resistance_attr11;
		public int resistance_attr12;
		public int resistance_attr20;
		public int resistance_attr21;

		/// <summary>after - before（レベルアップ・進化で増える分）</summary>
		public static StatusVO GetDiffStatusVO(StatusVO before, StatusVO after)
		{
			// For example, before hp 100 and after hp 130 gives hp 30, and a stat that drops gives
			// a negative value.
			return Combine(before, after, -1);
		}

		/// <summary>a + b（職属性と強化の合計など）</summary>
		public static StatusVO GetSumStatusVO(StatusVO a, StatusVO b)
		{
			// The arguments are passed in swapped order, which does not change a sum.
			return Combine(b, a, 1);
		}

		/// <summary>
		/// Computes b + sign × a for every field, with sign either 1 or -1 from the callers. A
		/// field added to StatusVO must also be added here, or it stays 0 in every result.
		/// </summary>
		private static StatusVO Combine(StatusVO a, StatusVO b, int sign)
		{
			var vo = new StatusVO();
			vo.hp = b.hp + sign * a.hp;
			vo.mp = b.mp + sign * a.mp;
			vo.physical_offence = b.physical_offence + sign * a.physical_offence;
			vo.physical_defence = b.physical_defence + sign * a.physical_defence;
			vo.magical_offence = b.magical_offence + sign * a.magical_offence;
			vo.magical_defence = b.magical_defence + sign * a.magical_defence;
			vo.mind = b.mind + sign * a.mind;
			vo.agility = b.agility + sign * a.agility;
			vo.double_ratio = b.double_ratio + sign * a.double_ratio;
			vo.resistance_attr1 = b.resistance_attr1 + sign * a.resistance_attr1;
			vo.resistance_attr10 = b.resistance_attr10 + sign * a.resistance_attr10;
			vo.resistance_attr11 = b.resistance_attr11 + sign * a.resistance_attr11;
			vo.resistance_attr12 = b.resistance_attr12 + sign * a.resistance_attr12;
			vo.resistance_attr20 = b.resistance_attr20 + sign * a.resistance_attr20;
			vo.resistance_attr21 = b.resistance_attr21 + sign * a.resistance_attr21;
			return vo;
		}
	}
}
