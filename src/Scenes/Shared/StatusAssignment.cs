/*
 * Fills stat labels under this object from three kinds of data. Awake caches up to nine Text
 * components by child name, and every SetData overload skips any label that was not found. The
 * UnitVO overload writes absolute values. The StatusVO overload writes signed values and can hide
 * each label and its background. The KeyRingVO overload shows how much a key ring would change a
 * unit's stats: flat ring values plus a percent bonus, computed from summed passive ability
 * percents with the unit's existing percents removed.
 */
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;

using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.Shared
{
	/// <summary>
	/// 能力値を取得するシーンに行くと、アタッチされているオブジェクトを読んで
	/// ステータスを記憶しておく。
	/// パラメタ分布では、そのステータの数字だけ書き換える
	/// </summary>
	public class StatusAssignment : MonoBehaviour
	{
		/// <summary>
		/// Null when Awake finds no matching child, so a prefab can carry only some of the stats.
		/// </summary>
		private Text _hpText;
		private Text _mpText;
		private Text _atkText;
		private Text _magicAtkText;
		private Text _defText;
		private Text _magicDefText;
		private Text _mindText;
		private Text _agilityText;
		private Text _doubleRatioText;

		/// <summary>
		/// Must run before any SetData call; until then every label is null and nothing is written.
		/// </summary>
		private void Awake ()
		{
			_hpText = FindTextComponent( "HP" );
			_mpText = FindTextComponent( "MP" );
			_atkText = FindTextComponent( "Atk" );
			_magicAtkText = FindTextComponent( "MagicAtk" );
			_defText = FindTextComponent( "Def" );
			_magicDefText = FindTextComponent( "MagicDef" );
			_mindText = FindTextComponent( "Mind" );
			_agilityText = FindTextComponent( "Agility" );
			_doubleRatioText = FindTextComponent( "DoubleRatio" );
		}

		private Text FindTextComponent( string goName )
		{
			GameObject go = ComponentExtensions.FindDeep( transform, goName, true );
			if( go == null )
			{
				return null;
			}
			return go.GetComponent<Text>();
		}

		/// <summary>
		/// ユニット表示用の数値割り振り
		/// </summary>
		public void SetData( UnitVO unitVO )
		{
			if( _hpText != null )
			{
				_hpText.text = unitVO.max_hp.ToString();
			}
			if( _mpText != null )
			{
				_mpText.text = unitVO.max_mp.ToString();
			}
			if( _atkText != null )
			{
				_atkText.text = unitVO.physical_offence.ToString();
			}
			if( _magicAtkText != null )
			{
				_magicAtkText.text = unitVO.magical_offence.ToString();
			}
			if( _defText != null )
			{
				_defText.text = unitVO.physical_defence.ToString();
			}
			if( _magicDefText != null )
			{
				_magicDefText.text = unitVO.magical_defence.ToString();
			}
			if( _mindText != null )
			{
				_mindText.text = unitVO.total_mind.ToString();
			}
			if( _agilityText != null )
			{
				_agilityText.text = unitVO.total_agility.ToString();
			}
			if( _doubleRatioText != null )
			{
				// 表示は10で割ったものを表示する
				_doubleRatioText.text = ( unitVO.total_double_ratio / 10 ).ToString() + "%";
			}
		}


		/// <summary>
		/// Each label's parent is treated as its background, and its Image is toggled together with
		/// the text.
		/// </summary>
		public void SetData( StatusVO statusVO, bool isPlusSign = true )
		{
			string firstSymbol = isPlusSign ? "+" : string.Empty;
			// double_ratio is divided by 10 before the sign check, so with integer division a raw
			// value of 5 becomes 0 and is hidden when isPlusSign is true.
			var statusValueDic = new List<KeyValuePair<Text, int>> {
				new KeyValuePair<Text, int>( _hpText, statusVO.hp ),
				new KeyValuePair<Text, int>( _mpText, statusVO.mp ),
				new KeyValuePair<Text, int>( _atkText, statusVO.physical_offence ),
				new KeyValuePair<Text, int>( _magicAtkText, statusVO.magical_offence ),
				new KeyValuePair<Text, int>( _defText, statusVO.physical_defence ),
				new KeyValuePair<Text, int>( _magicDefText, statusVO.magical_defence ),
				new KeyValuePair<Text, int>( _mindText, statusVO.mind ),
				new KeyValuePair<Text, int>( _agilityText, statusVO.agility ),
				new KeyValuePair<Text, int>( _doubleRatioText, statusVO.double_ratio / 10 ),
			};

			foreach( var info in statusValueDic )
			{
				Text uGuiText = info.Key;
				if( uGuiText == null )
				{
					continue;
				}

				GameObject backGround = uGuiText.transform.parent.gameObject;

				// With isPlusSign, zero or negative values hide both text and background. Without
				// it, every value is shown, so -3 prints as "-3".
				if( isPlusSign && info.Value <= 0 )
				{
					Image hiddenImage = backGround.GetComponent<Image>();
					if( hiddenImage != null )
					{
						hiddenImage.enabled = false;
					}
					uGuiText.enabled = false;
				}
				else
				{
					Image uGuiImage = backGround.GetComponent<Image>();
					if( uGuiImage != null )
					{
						uGuiImage.enabled = true;
					}

					uGuiText.enabled = true;
					// Prefixes "+" only when isPlusSign, e.g. 12 becomes "+12".
					uGuiText.text = firstSymbol + info.Value;

					// パーセンテージ表示を変換
					if( uGuiText == _doubleRatioText )
					{
						uGuiText.text += "%";
					}
				}

			}

		}

		/// <summary>
		/// Each stat shows the ring's flat value. When the ring's own passive percent for that stat
		/// is positive, the extra percent gain from GetRisingValue is added on top.
		/// </summary>
		public void SetData( KeyRingVO keyRingVO, UnitVO unit )
		{
			// Percents granted by this ring's passive abilities alone.
			var passiveAbilityPercentDic = GetAbilityPercentValue( keyRingVO.passiveAbilityCodes );
			// Percents the unit already gets from its own key rings and emblems, used to strip
			// those bonuses back out of its current stats.
			var unitPassiveAbilityPercentDic = GetUnitAbilityPercentValue( unit.id );


			if( _hpText != null )
			{
				int risingHp = keyRingVO.hp;
				// Keys must match the ones built in GetAbilityPercentValue; a missing key throws.
				if( passiveAbilityPercentDic[ "HP" ] > 0 )
				{
					risingHp += GetRisingValue( unit.max_hp, keyRingVO.hp, passiveAbilityPercentDic[ "HP" ], unitPassiveAbilityPercentDic[ "HP" ] );
				}

				// The "+#;-#;" format writes a sign on non-zero values, e.g. 265 becomes "+265"
				// and -7 becomes "-7".
				_hpText.text = risingHp.ToString( "+#;-#;" );

				// Cleared when the ring's unit_id equals this unit's id, so no change is shown for
				// that case.
				if( _hpText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_hpText.text = string.Empty;
				}
			}
			if( _mpText != null )
			{
				int risingMp = keyRingVO.mp;
				if( passiveAbilityPercentDic[ "MP" ] > 0 )
				{
					risingMp += GetRisingValue( unit.max_mp, keyRingVO.mp, passiveAbilityPercentDic[ "MP" ], unitPassiveAbilityPercentDic[ "MP" ] );
				}
				_mpText.text = risingMp.ToString( "+#;-#;" );

				if( _mpText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_mpText.text = string.Empty;
				}
			}
			if( _atkText != null )
			{
				int risingAttack = keyRingVO.physical_offence;
				if( passiveAbilityPercentDic[ "物理攻撃" ] > 0 )
				{
					risingAttack += GetRisingValue( unit.physical_offence, keyRingVO.physical_offence, passiveAbilityPercentDic[ "物理攻撃" ], unitPassiveAbilityPercentDic[ "物理攻撃" ] );
				}
				_atkText.text = risingAttack.ToString( "+#;-#;" );

				if( _atkText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_atkText.text = string.Empty;
				}
			}
			if( _magicAtkText != null )
			{
				int risingMagicAttack = keyRingVO.magical_offence;
				if( passiveAbilityPercentDic[ "魔法攻撃" ] > 0 )
				{
					risingMagicAttack += GetRisingValue( unit.magical_offence, keyRingVO.magical_offence, passiveAbilityPercentDic[ "魔法攻撃" ], unitPassiveAbilityPercentDic[ "魔法攻撃" ] );
				}
				_magicAtkText.text = risingMagicAttack.ToString( "+#;-#;" );

				if( _magicAtkText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_magicAtkText.text = string.Empty;
				}
			}
			if( _defText != null )
			{
				int risingDef = keyRingVO.physical_defence;
				if( passiveAbilityPercentDic[ "物理防御" ] > 0 )
				{
					risingDef += GetRisingValue( unit.physical_defence, keyRingVO.physical_defence, passiveAbilityPercentDic[ "物理防御" ], unitPassiveAbilityPercentDic[ "物理防御" ] );
				}
				_defText.text = risingDef.ToString( "+#;-#;" );

				if( _defText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_defText.text = string.Empty;
				}
			}
			if( _magicDefText != null )
			{
				int risingMagicDef = keyRingVO.magical_defence;
				if( passiveAbilityPercentDic[ "魔法防御" ] > 0 )
				{
					risingMagicDef += GetRisingValue( unit.magical_defence, keyRingVO.magical_defence, passiveAbilityPercentDic[ "魔法防御" ], unitPassiveAbilityPercentDic[ "魔法防御" ] );
				}
				_magicDefText.text = risingMagicDef.ToString( "+#;-#;" );

				if( _magicDefText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_magicDefText.text = string.Empty;
				}
			}
			if( _mindText != null )
			{
				int risingMind = keyRingVO.mind;
				if( passiveAbilityPercentDic[ "精神力" ] > 0 )
				{
					risingMind += GetRisingValue( unit.total_mind, keyRingVO.mind, passiveAbilityPercentDic[ "精神力" ], unitPassiveAbilityPercentDic[ "精神力" ] );
				}
				_mindText.text = risingMind.ToString( "+#;-#;" );

				if( _mindText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_mindText.text = string.Empty;
				}
			}
			if( _agilityText != null )
			{
				int risingAgility = keyRingVO.agility;
				if( passiveAbilityPercentDic[ "素早さ" ] > 0 )
				{
					risingAgility += GetRisingValue( unit.total_agility, keyRingVO.agility, passiveAbilityPercentDic[ "素早さ" ], unitPassiveAbilityPercentDic[ "素早さ" ] );
				}
				_agilityText.text = risingAgility.ToString( "+#;-#;" );

				if( _agilityText.text.Equals( "0" ) || keyRingVO.unit_id == unit.id )
				{
					_agilityText.text = string.Empty;
				}
			}
			if( _doubleRatioText != null )
			{
				// 表示は10で割ったものを表示する
				_doubleRatioText.text = ( keyRingVO.double_ratio / 10 ).ToString( "+#;-#;" ) + "%";

				// Tested on the raw double_ratio, so a ring value of 5 is still shown even though
				// 5 / 10 formats with no digits.
				if( keyRingVO.double_ratio == 0 || keyRingVO.unit_id == unit.id )
				{
					_doubleRatioText.text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Adds up per-mille values from each code's master entry into fractional percents. For
		/// example, hp_percent values of 50 and 100 give an HP entry of 0.15. Attr1 fields feed the
		/// physical keys and attr10 fields feed the magical keys.
		/// </summary>
		Dictionary<string, float> GetAbilityPercentValue( List<int> abilityCodes )
		{
			var passiveAbilityDic = new Dictionary<string, float> {
				{ "HP", 0.0f },
				{ "MP", 0.0f },
				{ "物理攻撃", 0.0f },
				{ "魔法攻撃", 0.0f },
				{ "物理防御", 0.0f },
				{ "魔法防御", 0.0f },
				{ "精神力", 0.0f },
				{ "素早さ", 0.0f },
			};

			foreach( int abilityCode in abilityCodes )
			{
				// Every code must exist in PassiveAbilityMasterDic.
				PassiveAbilityMasterVO keyRingPassive = MasterVO.Instance.PassiveAbilityMasterDic[ abilityCode ];
				passiveAbilityDic[ "HP" ] += keyRingPassive.hp_percent / 1000.0f;
				passiveAbilityDic[ "MP" ] += keyRingPassive.mp_percent / 1000.0f;
				passiveAbilityDic[ "物理攻撃" ] += keyRingPassive.offense_attr1_percent / 1000.0f;
				passiveAbilityDic[ "魔法攻撃" ] += keyRingPassive.offense_attr10_percent / 1000.0f;
				passiveAbilityDic[ "物理防御" ] += keyRingPassive.defense_attr1_percent / 1000.0f;
				passiveAbilityDic[ "魔法防御" ] += keyRingPassive.defense_attr10_percent / 1000.0f;
				passiveAbilityDic[ "精神力" ] += keyRingPassive.mind_percent / 1000.0f;
				passiveAbilityDic[ "素早さ" ] += keyRingPassive.agility_percent / 1000.0f;
			}
			return passiveAbilityDic;
		}

		/// <summary>
		/// キーリングボーナスを無視したユニットの能力ボーナス
		/// </summary>
		Dictionary<string, float> GetUnitAbilityPercentValue( int unitId )
		{
			// Gathers every key ring and emblem whose unit_id matches. A code that appears twice
			// is counted twice in the sums below.
			var unitKeyRing = App.core.playerVO.keyRings.Where( a => ( a.unit_id == unitId ) ).ToList();
			var unitEmblem = App.core.playerVO.emblems.Where( a => a.unit_id == unitId ).ToList();

			var passiveAbilityCodes = new List<int>();
			unitKeyRing.ForEach( a => a.passiveAbilityCodes.ForEach( code => passiveAbilityCodes.Add( code ) ) );
			foreach( EmblemVO emblem in unitEmblem )
			{
				// Each emblem adds exactly one code: its role code when IsApplyRoleBonus(null) is
				// true, otherwise its normal code.
				if( emblem.IsApplyRoleBonus( null ) )
				{
					passiveAbilityCodes.Add( emblem.master.role_passive_ability_code );
				}
				else
				{
					passiveAbilityCodes.Add( emblem.master.normal_passive_ability_code );
				}
			}
			var passiveAbilityDic = new Dictionary<string, float> {
				{ "HP", 0.0f },
				{ "MP", 0.0f },
				{ "物理攻撃", 0.0f },
				{ "魔法攻撃", 0.0f },
				{ "物理防御", 0.0f },
				{ "魔法防御", 0.0f },
				{ "精神力", 0.0f },
				{ "素早さ", 0.0f },
			};

			// Uses the same summing as GetAbilityPercentValue, so both dictionaries share the same
			// keys and scale.
			foreach( int abilityCode in passiveAbilityCodes )
			{
				PassiveAbilityMasterVO keyRingPassive = MasterVO.Instance.PassiveAbilityMasterDic[ abilityCode ];
				passiveAbilityDic[ "HP" ] += keyRingPassive.hp_percent / 1000.0f;
				passiveAbilityDic[ "MP" ] += keyRingPassive.mp_percent / 1000.0f;
				passiveAbilityDic[ "物理攻撃" ] += keyRingPassive.offense_attr1_percent / 1000.0f;
				passiveAbilityDic[ "魔法攻撃" ] += keyRingPassive.offense_attr10_percent / 1000.0f;
				passiveAbilityDic[ "物理防御" ] += keyRingPassive.defense_attr1_percent / 1000.0f;
				passiveAbilityDic[ "魔法防御" ] += keyRingPassive.defense_attr10_percent / 1000.0f;
				passiveAbilityDic[ "精神力" ] += keyRingPassive.mind_percent / 1000.0f;
				passiveAbilityDic[ "素早さ" ] += keyRingPassive.agility_percent / 1000.0f;
			}
			return passiveAbilityDic;
		}


		/// <summary>
		/// キーリングで加算・減算された後の値を計算
		/// </summary>
		int GetRisingValue( int unitStatus, int keyringValue, float keyringPassive, float unitPassive )
		{
			// 小数点切り捨て仕様調整
			float plainValue = unitStatus / ( 1.0f + unitPassive );
			// plainValue removes the unit's existing percent from its current stat. The ring's
			// flat value is added, and the combined percent is applied to that new base. Example:
			// unitStatus 1100 with unitPassive 0.1 gives plainValue 1000. A ring value of 50 with
			// keyringPassive 0.2 gives 1050 × 0.3 = 315.
			float risingValue = ( plainValue + keyringValue ) * ( unitPassive + keyringPassive );
			// Subtracts the bonus the unit already had (1100 - 1000 = 100), giving 215. The cast
			// truncates toward zero. The caller then adds the flat 50 for a displayed "+265",
			// which equals 1050 × 1.3 - 1100.
			int risingKeyringValue = (int)( risingValue - ( unitStatus - plainValue ) );
			return risingKeyringValue;
		}
	}
}
