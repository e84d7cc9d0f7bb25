/*
 * Defines key ring master rows and owned key ring instances. The master finds its item master row
 * by scanning App.core.itemMasters for kind 1 with kind_code equal to its code, builds asset paths
 * from that row's image name, and caches a label saying who may equip it. KeyRingVO reads its
 * master by key_ring_code. It reads stats from its own fields or sums them from its passive
 * abilities, and walks KeyRingLevelMasterVOs to work out experience needs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UniLinq;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>キーリングマスターVO</summary>
	[Serializable]
	public class KeyRingMasterVO
	{
		/// <summary>characterIDが『式姫に直接装備不可』を意味する値</summary>
		public static int MATERIAL_ONLY_REQUIRED_CODE = 999;

		/// <summary>characterIDが『売却オンリー』を意味する値</summary>
		public static int SELL_ONLY_REQUIRED_CODE = 1000;
		
		/// <summary>アイテムマスターの kind=1 が意味している項目。キーリング系統の値</summary>
		public static int KEYRING_KIND = 1;
		
		public int code;
		public string name;
		public int rarity;
		public int first_passive_ability_code;			//アビリティ1で付加されるパッシブアビリティ
		public int second_passive_ability_code;			//アビリティ2で付加されるパッシブアビリティ
		public int selling_item_code;
		public int selling_item_num;
		public int max_level;
		public int exp_type;
		public int active_ability_kind;
		/// <summary>
		/// -1 in each of the three required_* fields means no restriction, and equipmentRequired
		/// depends on that.
		/// </summary>
		public int required_shikihime_code=-1;
		public int required_tribe_kind=-1;
		public int required_attribute_kind=-1;
		
		/// <summary>キーリングオブジェクトへのパス</summary>
		public string asset_bundle_keyring_path
		{
			// Both paths rely on item_master resolving to a row.
			get {return AssetBundlePaths.keyring_path + item_master.image_name;}
		}
		
		/// <summary>キーリングアイコンへのパス</summary>
		public string asset_bundle_keyring_icon_path
		{
			get{ return AssetBundlePaths.keyring_icon_path + item_master.image_name;}
		}
		
		private ItemMasterVO _item_master;
		/// <summary>キーリングマスター(code) == アイテムマスター(kind_code)</summary>
		public ItemMasterVO item_master
		{
			get
			{
				if(_item_master == null)
				{
					// When no row matches, the default pair's Value is null, so the cache stays
					// empty and the scan repeats on the next read.
					_item_master = App.core.itemMasters.FirstOrDefault(a=>a.Value.kind_code == code && a.Value.kind == KEYRING_KIND).Value;
				}	
				return _item_master;
			}
		}
		
		private string _equipmentRequired;
		/// <summary>このキーリングを装備できる対象を文字列にして返す</summary>
		public string equipmentRequired
		{
			get
			{
				// The label is built once and cached; changing the required_* fields afterwards
				// does not rebuild it.
				if(_equipmentRequired != null)
					return _equipmentRequired;
					
				_equipmentRequired = string.Empty;
				// These literals equal MATERIAL_ONLY_REQUIRED_CODE and SELL_ONLY_REQUIRED_CODE;
				// both show as unequippable.
				if(required_shikihime_code == 999 || required_shikihime_code == 1000)
				{
					_equipmentRequired = "装備不可";
				}
				else if(required_shikihime_code != -1)
				{
					ShikihimeMasterVO vo = App.core.shikihimeMasters[required_shikihime_code];
					// If the lookup gives null, the label stays the empty string set above.
					if(vo != null)
						_equipmentRequired = vo.name + "のみ";
				}
				else
				{
					// A tribe restriction takes priority, and the attribute kind is read only when
					// no tribe is set. Codes 1 to 6 are weapon types while 0, 10 to 12, 20 and 21
					// are attributes, so one switch serves both. E.g. tribe -1 with attribute 11
					// gives "水属性のみ", and both at -1 give "なし".
					int tmp_code = required_tribe_kind;
					//武器タイプにも属性が存在するので、下記条件を付けておく
					if(tmp_code == -1)
						tmp_code = required_attribute_kind;
					
					switch(tmp_code)
					{
						case  1:	_equipmentRequired = "刀系のみ"; break;
						case  2:	_equipmentRequired = "槍系のみ"; break;
						case  3:	_equipmentRequired = "斧系のみ"; break;
						case  4:	_equipmentRequired = "弓系のみ"; break;
						case  5:	_equipmentRequired = "術系のみ"; break;
						case  6:	_equipmentRequired = "回復系のみ"; break;
						case  0:	_equipmentRequired = "無属性のみ"; break;
						case 10:	_equipmentRequired = "火属性のみ"; break;
						case 11:	_equipmentRequired = "水属性のみ"; break;
						case 12:	_equipmentRequired = "風属性のみ"; break;
						case 20:	_equipmentRequired = "光属性のみ"; break;
						case 21:	_equipmentRequired = "闇属性のみ"; break;
						case -1:	_equipmentRequired = "なし"; break;
						default:	_equipmentRequired = "ERROR"; break;
					}
				}
				
				return _equipmentRequired;
			}
		}
	}
	
	public class KeyRingVO
	{
		public int id;
		public int key_ring_code;
		public int exp;
		public int level;
		public int unit_id;
		public int position;	//装備スロットのポジション 0,1,2,3
		public int power;
		public int physical_offence;
		public int physical_defence;
		public int magical_offence;
		public int magical_defence;
		public int hp;
		public int mp;
		public int mind;
		public int agility;
		public int required_quantity;
		public int double_ratio;
		public int active_ability_code;
		public bool favorited;
		public List<int> passiveAbilityCodes;	//パッシブアビリティコードを格納した値
		
		public KeyRingMasterVO master
		{
			get
			{
				return App.core.keyRingMasterDic[key_ring_code];
			}
		}
		
		public int GetStatus(string statusName)
		{
			// Looks up a public instance field of KeyRingVO with exactly this name and unboxes its
			// value as an int, so names such as hp or agility take this branch.
			var field = typeof(KeyRingVO).GetField(statusName);
			if(field != null)
				return (int)field.GetValue(this);
			else
			{
				// A name matching no field is summed over every passive ability on the ring, each
				// asked for the same status name.
				int status = 0;
				foreach(var code in passiveAbilityCodes)
				{
					status += MasterVO.Instance.PassiveAbilityMasterDic[code].GetStatus(statusName);
				}
				return status;
			}
		}
		
		/// <summary>この武具レベルになるために必要な武具経験値を取得する</summary>
		public int GetRemainingEXP(int a_exp=-1, int a_rarity=-1, int a_exp_type=-1, int a_keyRing_level=-1, int a_max_level=-1)
		{
			// -1 in a parameter means take the value from this instance or its master, so -1
			// cannot be passed as a real value.
			if(a_exp==-1) a_exp = exp;
			if(a_rarity==-1) a_rarity = master.rarity;
			if(a_exp_type==-1) a_exp_type = master.exp_type;
			if(a_keyRing_level==-1) a_keyRing_level = level;
			if(a_max_level==-1) a_max_level = master.max_level;
			
			//１～キーリングレベルまでを順番にチェックし(同時に経験値アイテムから加算していく)
			//最後に現経験値からキーリングレベルに必要な経験値を引いた値を返す。最大経験値だった場合は“-1”を返す。
			for(var levelCount=1; ; ++levelCount)
			{
				// The max level check comes first, so a ring at or above max_level always gets -1.
				// Below that, each level from 1 to level-1 subtracts its required_quantity from
				// a_exp, treating each row as the cost of that one step.
				if(levelCount >= a_max_level)
					return -1;
				if(levelCount >= a_keyRing_level)
					break;
				
				var masterVO = MasterVO.Instance.KeyRingLevelMasterVOs.Find(a=>a.level == levelCount && a.rarity == a_rarity && a.exp_type == a_exp_type);
				if(masterVO == null)
					return -1;
				else
					a_exp -= masterVO.required_quantity;
			}
			
			// Example: level 3, max 10, exp 250, with rows of 100 for levels 1 and 2 and 150 for
			// level 3: 250-100-100 leaves 50, and 150-50 = 100 is still needed. A missing row
			// anywhere gives -1.
			var nextMaster = MasterVO.Instance.KeyRingLevelMasterVOs.Find(a=>a.level == a_keyRing_level && a.rarity == a_rarity && a.exp_type == a_exp_type);
			if(nextMaster == null)
				return -1;
			else
				return nextMaster.required_quantity - a_exp;
		}
		
		/// <summary>次のレベルに行くのに必要なキーリング経験値を返す。最大レベルなら０を返す。</summary>
		public int GetNextExp(int a_level=-1, int a_rarity=-1, int a_exp_type=-1, int a_max_level=-1)
		{
			if(a_level==-1) a_level = level;
			if(a_rarity==-1) a_rarity = master.rarity;
			if(a_exp_type==-1) a_exp_type = master.exp_type;
			if(a_max_level==-1) a_max_level = master.max_level;
			
			// Unlike GetRemainingEXP, a missing row or a level at or past max gives 0, not -1;
			// otherwise the current level's required_quantity is returned as it is.
			var masterVO = MasterVO.Instance.KeyRingLevelMasterVOs.Find(a=>a.level == a_level && a.rarity == a_rarity && a.exp_type == a_exp_type);
			if(masterVO == null)
				return 0;
			else if(a_level >= a_max_level)
				return 0;
			
			return masterVO.required_quantity;
		}
		
		public void CopyFrom(KeyRingVO vo)
		{
			id = vo.id;
			key_ring_code = vo.key_ring_code;
			exp = vo.exp;
			level = vo.level;
			unit_id = vo.unit_id;
			position = vo.position;
			power = vo.power;
			physical_offence = vo.physical_offence;
			physical_defence = vo.physical_defence;
			magical_offence = vo.magical_offence;
			magical_defence = vo.magical_defence;
			hp  = vo.hp ;
			mp = vo.mp;
			mind = vo.mind;
			agility = vo.agility;
			required_quantity = vo.required_quantity;
			double_ratio = vo.double_ratio;
			favorited = vo.favorited;
			active_ability_code = vo.active_ability_code;
			
			// A new list is built so the two rings do not share one passive code list.
			passiveAbilityCodes = new List<int>();
			foreach(var pa in vo.passiveAbilityCodes)
			{
				passiveAbilityCodes.Add(pa);
			}
		}
	}
}
