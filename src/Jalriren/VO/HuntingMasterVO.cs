/*
 * Holds one hunting master row as sent by the server and resolves related master rows on demand.
 * Start and end strings are parsed on every read. The enemy group, enemy unit and required item
 * properties look up MasterVO.Instance dictionaries by the stored codes, so those dictionaries
 * must be loaded before any of these properties is read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniLinq;
namespace Jalriren.VO{
	[Serializable]
	public class HuntingMasterVO
	{
		/// <summary>急募納品クエストのグループコード</summary>
		public const int NORMAL_HUNTING_GROUP_CODE = 1;
		/// <summary>回復アイテム</summary>
		public const int RECOVER_ITEM_CODE = 120;
		//フィールド
		public int code;
		public int group_code;
		public int enemy_group_code;
		public int party_num;
		public int required_item_code;
		public int required_item_num;
		/// <summary>出現エリアコード</summary>
		public List<int> area_codes;
		/// <summary>出現レイドコード</summary>
		public List<int> raid_codes;
		public string description;
		public int next_hunting_code;
		public string beginning_at_str;	//サーバから送られてくるのはstring
		public string end_at_str;		//サーバから送られてくるのはstring
		
		//プロパティ
		public DateTime beginning_at
		{
			get
			{
				// An empty or null string gives DateTime.MinValue here and DateTime.MaxValue for
				// end_at, so a missing bound leaves the hunt open on that side; DateTime.Parse
				// throws on text it cannot read.
				return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue;
			}
		}
		public DateTime end_at
		{
			get
			{
				return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue;
			}
		}
		
		/// <summary>敵グループマスターVO</summary>
		public EnemyGroupMasterVO enemy_group_master
		{
			get
			{
				return MasterVO.Instance.EnemyGroupMasterDic[enemy_group_code];
			}
		}
		
		/// <summary>敵マスターVO</summary>
		public EnemyUnitMasterVO enemy_unit_master
		{
			get
			{
				// Only the group's first enemy unit code is used; an empty code list makes
				// FirstOrDefault return 0, which then becomes the lookup key.
				return MasterVO.Instance.EnemyUnitMasterDic[enemy_group_master.enemy_unit_codes.FirstOrDefault()];
			}
		}
		
		/// <summary>納品アイテムマスターVO</summary>
		public ItemMasterVO required_item_master
		{
			get
			{
				return MasterVO.Instance.ItemMasterDic[required_item_code];
			}
		}
	}	
}
