/*
 * Master row for a passive ability whose percentage fields can also be read by field name through
 * reflection.
 */
using System;
using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// パッシブアビリティのマスター。*_percentは1000分率。description・special_descriptionはカンマ区切り。
	/// </summary>
	[Serializable]
	public class PassiveAbilityMasterVO
	{
		/// <summary>効果名の言い換え</summary>
		public static readonly Dictionary<string, string> variantList = new Dictionary<string, string> {
			{ "アミュレットボーナス", "魔具ボーナス" },
		};

		public int code;
		public string description;
		public string special_description = string.Empty;
		public int hp_percent;
		public int mp_percent;
		public int offense_attr1_percent;	//物理攻撃
		public int offense_attr10_percent;	//魔法攻撃
		public int defense_attr1_percent;	//物理防御
		public int defense_attr10_percent;	//魔法防御
		public int mind_percent;
		public int agility_percent;

		/// <summary>
		/// 名前が一致するintのフィールドの値。ない名前は0。
		/// </summary>
		public int GetStatus(string statusName)
		{
			// GetField with only a name matches public fields by exact, case-sensitive name. For
			// example, "hp_percent" returns hp_percent, while "HP_percent" finds nothing and
			// returns 0.
			var field = typeof(PassiveAbilityMasterVO).GetField(statusName);
			// Non-int fields such as description also give 0, but any public int field matches,
			// including code.
			if (field == null || field.FieldType != typeof(int))
				return 0;
			return (int)field.GetValue(this);
		}
	}
}
