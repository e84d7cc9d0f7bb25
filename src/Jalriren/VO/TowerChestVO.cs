/*
 * A chest won in the tower, identified by id and marked with the time it dropped.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// 塔で手に入れた宝箱。開けるとサーバーから中身が返る。
	/// </summary>
	public class TowerChestVO
	{
		public int id;
		public DateTime dropped_at;
	}
}
