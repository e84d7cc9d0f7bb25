/*
 * A learned passive ability identified by code, with a comparison for sorting by code in ascending
 * order.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// ユニットが覚えているパッシブアビリティ。
	/// </summary>
	public class PassiveAbilityVO
	{
		public int code;

		public static readonly Comparison<PassiveAbilityVO> CodeAscending = (a, b) => a.code.CompareTo(b.code);
	}
}
