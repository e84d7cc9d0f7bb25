/*
 * Describes one shikihime and computes what the UI and battle need from it. The stats from
 * total_attrs land in the total_ properties in STATUS_LIST order. Masters, image paths and party
 * position are looked up again through App.core each time they are read. Active abilities are
 * built lazily from their codes and cached, and the enhancement and evolution checks compare
 * next-level masters against App.core.items.
 */
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
	/// <summary>
	/// 式姫（プレイヤーや他プレイヤーのユニット）のVO。/api/units.json の1件。
	/// </summary>
	public class UnitVO : UnitVOBase
	{
		/// <summary>
		/// total_attrsの並び。hp・mpは max_hp・max_mp に、他は "total_" + 名前 のプロパティに入る。
		/// </summary>
		public static readonly string[] STATUS_LIST = {
			"hp",
			"mp",
			"physical_offence",
			"physical_defence",
			"magical_offence",
			"magical_defence",
			"mind",
			"agility",
			"double_ratio",
			"critical_ratio",
			"counter_ratio",
			"atb_adjust_ratio",
			"hate_inc_ratio",
			"hate_dec_ratio",
			"resistance_attr1",		//物理耐性
			"resistance_attr10",	//火
			"resistance_attr11",	//水
			"resistance_attr12",	//風
			"resistance_attr20",	//光
			"resistance_attr21",	//闇
		};

		public int shikihime_code;
		public int appearance_code;		//アバター装備中はアバターの見た目
		public int rarity;
		public int job_code;
		public int job_level;
		public int job_kind;
		public int attribute_kind;
		public int exp;
		public int max_level;
		public int power;
		public int enhancement_id;
		public int enhancement_code;
		public int enhancement_level;
		public int required_soul_num_to_evolve;	//進化に必要な型紙の数。0なら進化できない
		public int max_key_ring_count;
		public int drop_bonus_level;
		public int avatar_id;			//0ならアバターなし
		public bool favorited;

		// 持ち主
		public int player_id;
		public string player_name;
		public bool player_unit_flg;	//主人公

		// バトル
		public int real_hp;
		public int real_mp;
		public int sp;
		public int until_next_turn;
		public int atb_total_msec;
		public bool hate;
		public bool action_inquiry;
		/// <summary>出撃順が一番目のパーティ（App.core.selectedPartyVOs[0]）にいるか</summary>
		public bool in_first_order_party { get { return App.core.selectedPartyVOs.Count > 0 && App.core.selectedPartyVOs[0].partyUnitVOs.Exists(a => a.unit_id == id); } }
		/// <summary>出撃するパーティの中の枠の位置</summary>
		public int party_unit_index {
			get {
				// Parties are searched in selection order and the first slot holding this unit's
				// id wins; a unit in no selected party gives 0.
				var partyUnitVO = App.core.selectedPartyVOs.SelectMany(a => a.partyUnitVOs).FirstOrDefault(a => a.unit_id == id);
				return partyUnitVO == null ? 0 : partyUnitVO.unit_index;
			}
		}

		public List<int> active_ability_codes;
		public List<PassiveAbilityVO> passive_abilities;
		/// <summary>active_ability_codes を変えたら null にして作り直させる</summary>
		public List<ActiveAbilityVO> _active_abilities;

		// ステータス（total_attrsで入る）
		public int max_hp { get; set; }
		public int max_mp { get; set; }
		public int total_physical_offence { get; set; }
		public int total_physical_defence { get; set; }
		public int total_magical_offence { get; set; }
		/// <summary>
		/// Both total_magical_defence and magical_defence read and write this field, so they are
		/// one value under two names.
		/// </summary>
		public int _magical_defence;
		public int total_magical_defence { get { return _magical_defence; } set { _magical_defence = value; } }
		public int total_mind { get; set; }
		public int total_agility { get; set; }
		public int total_double_ratio { get; set; }
		public int total_critical_ratio { get; set; }
		public int total_counter_ratio { get; set; }
		public int total_atb_adjust_ratio { get; set; }
		public int total_hate_inc_ratio { get; set; }
		public int total_hate_dec_ratio { get; set; }
		public int total_resistance_attr1 { get; set; }
		public int total_resistance_attr10 { get; set; }
		public int total_resistance_attr11 { get; set; }
		public int total_resistance_attr12 { get; set; }
		public int total_resistance_attr20 { get; set; }
		public int total_resistance_attr21 { get; set; }

		/// <summary>
		/// The short names alias the total_ properties: setting physical_offence changes
		/// total_physical_offence, and the reverse.
		/// </summary>
		public int physical_offence { get { return total_physical_offence; } set { total_physical_offence = value; } }
		public int physical_defence { get { return total_physical_defence; } set { total_physical_defence = value; } }
		public int magical_offence { get { return total_magical_offence; } set { total_magical_offence = value; } }
		public int magical_defence { get { return _magical_defence; } set { _magical_defence = value; } }

		/// <summary>active_ability_codesの順。コードがなければ null</summary>
		public List<ActiveAbilityVO> active_abilities
		{
			get
			{
				// Built once on first read; while active_ability_codes is null nothing is cached
				// and every read returns null.
				if (_active_abilities == null && active_ability_codes != null)
				{
					_active_abilities = active_ability_codes.Select(code => {
						var vo = new ActiveAbilityVO();
						vo.code = code;
						// Each code gets its own ActiveAbilityVO, so the codes [3, 3] give two
						// separate objects in that order.
						vo.Init();
						return vo;
					}).ToList();
				}
				return _active_abilities;
			}
		}

		public ShikihimeMasterVO shikihime_master { get { return App.core.shikihimeMasters[shikihime_code]; } }
		public int base_job_attribute_code { get { return App.core.jobMasters[job_code].base_job_attribute_code; } }
		/// <summary>nextJobExpMastersのキー（職の経験値グループ）</summary>
		public int exp_code { get { return App.core.jobExpGroupMasters[job_code]; } }

		/// <summary>
		/// All these paths follow appearance_code, so with an avatar equipped they show the avatar;
		/// only original_chip_path goes through the shikihime master.
		/// </summary>
		public string image_name { get { return GetImageNameFromAppearanceCode(appearance_code); } }
		public string face_icon_image_path { get { return AssetBundlePaths.face_icon_path + image_name; } }
		public string face_icon_mask_path { get { return AssetBundlePaths.face_icon_mask_path + image_name; } }
		public string face_scene_image_path { get { return AssetBundlePaths.face_scene_path + image_name; } }
		public string chip_path { get { return AssetBundlePaths.char_chip_path + image_name; } }
		/// <summary>アバターを外したときの見た目</summary>
		public string original_chip_path { get { return shikihime_master.chip_path; } }

		/// <summary>
		/// appearance_code 12 gives "c_0_012_0001".
		/// </summary>
		public static string GetImageNameFromAppearanceCode(int appearance_code)
		{
			// D3 pads to at least three digits: 5 gives c_0_005_0001, while 1234 keeps all four
			// digits.
			return string.Format("c_0_{0:D3}_0001", appearance_code);
		}

		/// <summary>持っていなければ null</summary>
		public static UnitVO FindByShikihimeCode(int shikihime_code)
		{
			// Scans only the player's own units; with several units of the same shikihime, the
			// earliest one in App.core.unitVOs wins.
			return App.core.unitVOs.FirstOrDefault(vo => vo.shikihime_code == shikihime_code);
		}

		public ActiveAbilityVO GetActiveAbilityVO(int code)
		{
			// Reading active_abilities here builds the cache if it is not built yet.
			if (active_abilities == null)
			{
				return null;
			}
			return active_abilities.FirstOrDefault(vo => vo.code == code);
		}

		/// <summary>
		/// 御霊強化できるか。次のレベルがあり、強化アイテムか次のレベルの素材をすべて持っていれば true。
		/// </summary>
		public bool CanEnhance()
		{
			// The current level comes from the master entry of enhancement_code. The next level is
			// the entry for the same shikihime one level higher, and if there is none, the unit is
			// at its top level.
			int currentLevel = App.core.enhancementMasterDic[enhancement_code].level;
			var next = App.core.enhancementMasterDic.Values.FirstOrDefault(vo => vo.shikihime_code == shikihime_code && vo.level == currentLevel + 1);
			if (next == null)
			{
				return false;
			}
			// アイテム消費による強化
			var skipItems = App.core.itemMasters.Values.Where(vo => vo.kind == (int)ItemMasterVO.ITEM_KIND.ENHANCEMENT_SKIP && enhancement_level < vo.kind_code);
			// Any held skip item whose kind_code is above enhancement_level qualifies: at
			// enhancement_level 3, an item with kind_code 5 counts and one with kind_code 3 does
			// not. One such item with num above 0 is enough, and no materials are needed.
			if (skipItems.Any(master => App.core.items.Any(item => item.item_code == master.code && item.num > 0)))
			{
				return true;
			}
			// 標準強化
			if (next.requireItemVOs == null || next.requireItemVOs.Count == 0)
			{
				// A next level with no material list can only be reached through skip items, so it
				// reports false here.
				return false;
			}
			// Each requirement is checked against the first held stack of that item code; needing
			// 3 while holding 2 fails the whole check.
			return next.requireItemVOs.All(require => {
				var item = App.core.items.FirstOrDefault(a => a.item_code == require.itemVO.item_code);
				return item != null && item.num >= require.itemVO.num;
			});
		}

		/// <summary>
		/// 進化（絆）できるか。星5未満で、型紙を必要な数だけ持っていれば true。
		/// </summary>
		public bool CanEvolve()
		{
			// Rarity 5 is treated as the top, and a required count of 0 marks a unit that cannot
			// evolve at all.
			if (rarity >= 5 || required_soul_num_to_evolve == 0)
			{
				return false;
			}
			// The soul item is the first held item whose master kind_code equals this
			// shikihime_code; for example, needing 10 while holding 9 gives false.
			var item = App.core.items.FirstOrDefault(vo => vo.master.kind_code == shikihime_code);
			return item != null && item.num >= required_soul_num_to_evolve;
		}

		/// <summary>
		/// 値のコピー。リストは元と共有する。
		/// </summary>
		public UnitVO Clone()
		{
			// The _active_abilities cache is shared too, so the clone and the original hold the
			// same ability objects until one of them sets the cache to null.
			return (UnitVO)MemberwiseClone();
		}

		/// <summary>アクティブアビリティのエフェクト</summary>
		protected override IEnumerable<string> EffectNames()
		{
			if (active_abilities == null)
			{
				return Enumerable.Empty<string>();
			}
			// Names can repeat or be empty here; SetEffects in the base class removes both.
			return active_abilities.Select(a => a.master.effect);
		}
	}
}
