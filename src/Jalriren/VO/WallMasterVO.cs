/*
 * A plain serializable record for one castle wall that only holds master values.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// 城壁マスター。kindは攻撃に使うステータス（1:HP 2:物理攻撃 3:魔法攻撃）。
	/// </summary>
	[Serializable]
	public class WallMasterVO
	{
		public string name;
		public string description;
		public int kind;
		public int hp;				//城壁の最大HP
		public int required_power;	//ダメージを与えるのに必要な値
	}
}
