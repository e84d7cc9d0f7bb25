/*
 * Maps a battle buff to a texture and a Japanese caption, and builds the on-screen buff icon from
 * a prefab. BuildBattleBuffIcon instantiates prefabBuffIcon, asks GetIcon for the texture and
 * caption, and hands both, with the buff, to the clone's BattleBuffIcon component. GetIcon
 * switches on the buff's ability_kind. Inside some kinds it also reads the attr code, the buff
 * flag (up or down), or the level, which picks a texture from a stacked array. Every texture is an
 * inspector-assigned field, so an unset field, an unmatched attr or an unknown kind all give a
 * null texture.
 */
using UnityEngine;
using Jalriren.Battle;
using BattleInfo = Jalriren.Battle.BattleInfo;

namespace Scenes.ExpeditionMenu.Battle
{
    /// <summary>
    /// The fields are filled in the inspector and GetIcon only reads them, so any field left unset
    /// becomes a null icon at run time.
    /// </summary>
    public class BuffIconAsset : MonoBehaviour
    {

        /// <summary>
        /// Instantiated once per buff icon; its root object must carry the BattleBuffIcon component
        /// that BuildBattleBuffIcon fetches.
        /// </summary>
        public GameObject prefabBuffIcon;			// バフアイコンのprefab
        public Texture2D icon_absorb;				// 吸収撃
        public Texture2D icon_barrier;				// 護法壁
        public Texture2D icon_berserker;			// 狂戦士
        public Texture2D icon_reflection;			// 反撃
        public Texture2D icon_critical_up;			// 大打撃確率アップ
        /// <summary>
        /// Shared by two kinds, 23 (呪縛中) and 2086 (攻撃対象固定).
        /// </summary>
        public Texture2D icon_debuff;				// 呪縛
        /// <summary>
        /// Kind 10 shows this physical offense pair for attr codes 1, 2 and 3 alike; none of those
        /// codes has its own texture.
        /// </summary>
        public Texture2D icon_physic_offense_down;			// 攻撃ダウン
        public Texture2D icon_physic_offense_up;			// 攻撃アップ
        /// <summary>
        /// Kind 2 uses this pair for attr codes 1, 2 and 3.
        /// </summary>
        public Texture2D icon_physic_resistance_down;	// 物理耐性ダウン
        public Texture2D icon_physic_resistance_up;	// 物理耐性アップ
        /// <summary>
        /// Kind 2016 uses this pair for attr codes 1, 2 and 3.
        /// </summary>
        public Texture2D icon_physic_defense_down;	// 防御ダウン
        public Texture2D icon_physic_defense_up;	// 防御アップ
        /// <summary>
        /// This magic offense pair serves every element code of kind 10 (10, 11, 12, 20, 21); there
        /// are no per-element offense textures.
        /// </summary>
        public Texture2D icon_magic_offense_down;			// 攻撃ダウン
        public Texture2D icon_magic_offense_up;			// 攻撃アップ
        /// <summary>
        /// Kind 2 uses this pair only for attr -1; element codes get the per-element textures below
        /// instead.
        /// </summary>
        public Texture2D icon_magic_resistance_down;		// 魔法耐性ダウン
        public Texture2D icon_magic_resistance_up;			// 魔法耐性アップ
        public Texture2D icon_magic_defense_down;	// 防御ダウン
        public Texture2D icon_magic_defense_up;		// 防御アップ
        /// <summary>
        /// Per-element resistance textures for kind 2: attr 10 selects fire, 11 water, 12 wind, 20
        /// light and 21 dark, and the buff flag chooses up or down.
        /// </summary>
        public Texture2D icon_magic_resistance_up_fire;		// 属性耐性アップ
        public Texture2D icon_magic_resistance_up_water;	// 属性耐性アップ
        public Texture2D icon_magic_resistance_up_wind;		// 属性耐性アップ
        public Texture2D icon_magic_resistance_up_light;	// 属性耐性アップ
        public Texture2D icon_magic_resistance_up_dark;		// 属性耐性アップ
        public Texture2D icon_magic_resistance_down_fire;	// 属性耐性ダウン
        public Texture2D icon_magic_resistance_down_water;	// 属性耐性ダウン
        public Texture2D icon_magic_resistance_down_wind;	// 属性耐性ダウン
        public Texture2D icon_magic_resistance_down_light;	// 属性耐性ダウン
        public Texture2D icon_magic_resistance_down_dark;	// 属性耐性ダウン
        /// <summary>
        /// Per-element defense textures for kind 2016, selected by the same attr codes as the
        /// resistance set.
        /// </summary>
        public Texture2D icon_magic_defense_up_fire;		// 属性防御アップ
        public Texture2D icon_magic_defense_up_water;		// 属性防御アップ
        public Texture2D icon_magic_defense_up_wind;		// 属性防御アップ
        public Texture2D icon_magic_defense_up_light;		// 属性防御アップ
        public Texture2D icon_magic_defense_up_dark;		// 属性防御アップ
        public Texture2D icon_magic_defense_down_fire;		// 属性防御ダウン
        public Texture2D icon_magic_defense_down_water;		// 属性防御ダウン
        public Texture2D icon_magic_defense_down_wind;		// 属性防御ダウン
        public Texture2D icon_magic_defense_down_light;		// 属性防御ダウン
        public Texture2D icon_magic_defense_down_dark;		// 属性防御ダウン
        public Texture2D icon_poison;				// 毒アイコン
        public Texture2D icon_protect;				// 耐性アップ
        public Texture2D icon_quick_down;			// 素早さダウン
        public Texture2D icon_quick_up;				// 素早さアップ
        public Texture2D icon_rebirth;				// 双魂
        public Texture2D icon_regene;				// 再生
        public Texture2D icon_minus_regene;			// HP減少
        public Texture2D icon_regene_mp;			// 黙想
        public Texture2D icon_regene_stop;			// 生断
        public Texture2D icon_silence;				// 沈黙
        public Texture2D icon_stink;				// 悪臭
        public Texture2D icon_stun;					// さすまた
        /// <summary>
        /// Kind 27 indexes this array by stack level minus one, so element 0 is level 1 and the
        /// number of entries is the highest level that can be shown.
        /// </summary>
        public Texture2D[] icons_weaken;			// 衰退アイコン列
        public Texture2D icon_hp_burst;             // HP爆発
        public Texture2D icon_renyumi;              // 連弓神輿
        public Texture2D icon_teishin;              // 挺身
        public Texture2D icon_tamashi_mamori;       // 魂護
        public Texture2D icon_jump_mode;            // 飛翔槍
        public Texture2D icon_invisible;            // 飛翔
        public Texture2D icon_change;               // スキル変化
        public Texture2D icon_all;                  // 全体
        public Texture2D icon_mind_up;              // 精神力上昇
        public Texture2D icon_mind_down;            // 精神力低下
        public Texture2D icon_reflection_up;        // 反撃上昇
        public Texture2D icon_protect_for_damage;   // 一定ダメージ以下の追加状態異常無効
        public Texture2D icon_heal_delay;           // HP半分以下か効果時間終了時回復
        public Texture2D icon_undead;           // 一定時間HPが1以下にならない
        public Texture2D icon_burn;           // 火傷
        public Texture2D icon_frozen;           // 凍結
        public Texture2D icon_adverse_wind;           // 逆風
        public Texture2D icon_tired;            //疲労
        public Texture2D icon_curse;            //呪詛
        public Texture2D icon_sleep;            //睡眠
        /// <summary>
        /// Read by both kind 2021 and kind 2028, indexed by level minus one.
        /// </summary>
        public Texture2D[] icons_stack_buff_2021;   //素戔嗚_バフスタック
        /// <summary>
        /// Kind 2024's stack textures, indexed by level minus one.
        /// </summary>
        public Texture2D[] icons_stack_buff_2024;   //バフスタック_2024
        /// <summary>
        /// Kind 2065's stack textures, indexed by level minus one.
        /// </summary>
        public Texture2D[] icons_stack_buff_for_shikihime_924;   //月読_バフスタック
        public Texture2D icon_buff_for_shikihime_926_fire;   //天照_火属性バフ
        public Texture2D icon_buff_for_shikihime_926_light;   //天照_光属性バフ
        /// <summary>
        /// Kind 2083 picks one of these five by attr alone; the buff flag plays no part.
        /// </summary>
        public Texture2D icon_fire_activate;        //活性・火
        public Texture2D icon_water_activate;        //活性・水
        public Texture2D icon_wind_activate;        //活性・風
        public Texture2D icon_light_activate;        //活性・光
        public Texture2D icon_dark_activate;        //活性・闇
        public Texture2D icon_damage_drain;          //被ダメージ吸収
        /// <summary>
        /// A single texture for kind 2094; unlike the stack arrays, no level is read for it.
        /// </summary>
        public Texture2D icon_stack_buff_for_hyper_mode;   //伊邪那岐_バフ
        public Texture2D icon_hyper_mode;   //ハイパーモード
        public Texture2D icon_hyper_mode_over_heat;   //オーバーヒート
        public Texture2D icon_invincible;   //無敵
        public Texture2D icon_heal_benefit_up;  //被回復量上昇
        public Texture2D icon_heal_benefit_down;  //被回復量低下
        public Texture2D icon_easy_mode;    //てんぷり

        /// <summary>
        /// バフアイコンを生成
        /// </summary>
        public BattleBuffIcon BuildBattleBuffIcon(BattleInfo.Buff buff)
        {
            // Instantiate clones the prefab at the scene root, and BattleBuffIcon must sit on the
            // clone's root object for GetComponent to find it.
            var battle_buff_icon = Instantiate(prefabBuffIcon).GetComponent<BattleBuffIcon>();
            // Only an initial value; GetIcon overwrites it through its out parameter on every
            // path.
            string info = string.Empty;
            var icon = GetIcon(buff, out info);
            // The texture and caption go on exactly as returned, so when GetIcon matches nothing,
            // Initialize receives a null texture and an empty caption.
            battle_buff_icon.Initialize(icon, buff, info);
            return battle_buff_icon;
        }

        /// <summary>
        /// バフのアイコンと情報を取得
        /// </summary>
        public Texture2D GetIcon(BattleInfo.Buff buff, out string info)
        {
            // Copied to locals so the stack cases can rewrite level without changing the buff that
            // was passed in.
            int attr = buff.attr;
            bool is_buff = buff.buff;
            int level = buff.level;
            Texture2D icon = null;
            // Any path that matches no texture leaves this empty caption and the null texture set
            // just above.
            info = string.Empty;
            // ability_kind selects the family. Within a family, attr gives the physical or element
            // code, and buff gives the direction: true picks the up texture, false the down one.
            switch (buff.ability_kind)
            {
                // 再生・HP減少
                case 7:
                    // Kind 7 covers both directions: buff true shows regeneration, false shows
                    // steady HP loss.
                    if (is_buff)
                    {
                        icon = icon_regene;
                        info = "再生中";
                    }
                    else
                    {
                        icon = icon_minus_regene;
                        info = "HP減少中";
                    }
                    break;
                // 素早さ変動
                case 8:
                    // The same two-way choice on the buff flag, applied to speed.
                    if (is_buff)
                    {
                        icon = icon_quick_up;
                        info = "すばやさアップ";
                    }
                    else
                    {
                        icon = icon_quick_down;
                        info = "すばやさダウン";
                    }
                    break;

                // カウンター
                case 9:
                    // No direction check here, so the buff and debuff forms of kind 9 show the
                    // same counter icon.
                    icon = icon_reflection;
                    info = "カウンター発動";
                    break;

                // 能力値変動
                case 10:
                    // Each attr code is tested by its own if, not else-if, but attr holds a single
                    // value, so at most one branch assigns. Codes 1, 2 and 3 all land on the
                    // physical offense pair.
                    if (attr == 1)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_offense_up;
                            info = "攻撃アップ";
                        }
                        else
                        {
                            icon = icon_physic_offense_down;
                            info = "攻撃ダウン";
                        }
                    }
                    if (attr == 2)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_offense_up;
                            info = "攻撃アップ";
                        }
                        else
                        {
                            icon = icon_physic_offense_down;
                            info = "攻撃ダウン";
                        }
                    }
                    if (attr == 3)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_offense_up;
                            info = "攻撃アップ";
                        }
                        else
                        {
                            icon = icon_physic_offense_down;
                            info = "攻撃ダウン";
                        }
                    }
                    // This block and the four after it (codes 11, 12, 20, 21) all pick the same
                    // magic offense pair. An attr outside these eight codes leaves icon null and
                    // info empty with nothing logged, because the default branch only reports an
                    // unknown ability_kind.
                    if (attr == 10)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_offense_up;
                            info = "魔法攻撃アップ";
                        }
                        else
                        {
                            icon = icon_magic_offense_down;
                            info = "魔法攻撃ダウン";
                        }
                    }
                    if (attr == 11)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_offense_up;
                            info = "魔法攻撃アップ";
                        }
                        else
                        {
                            icon = icon_magic_offense_down;
                            info = "魔法攻撃ダウン";
                        }
                    }
                    if (attr == 12)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_offense_up;
                            info = "魔法攻撃アップ";
                        }
                        else
                        {
                            icon = icon_magic_offense_down;
                            info = "魔法攻撃ダウン";
                        }
                    }
                    if (attr == 20)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_offense_up;
                            info = "魔法攻撃アップ";
                        }
                        else
                        {
                            icon = icon_magic_offense_down;
                            info = "魔法攻撃ダウン";
                        }
                    }
                    if (attr == 21)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_offense_up;
                            info = "魔法攻撃アップ";
                        }
                        else
                        {
                            icon = icon_magic_offense_down;
                            info = "魔法攻撃ダウン";
                        }
                    }
                    break;

                // 毒
                case 12:
                    icon = icon_poison;
                    info = "毒状態";
                    break;

                // スタン
                case 14:
                    icon = icon_stun;
                    info = "スタン状態";
                    break;

                // 悪臭
                case 15:
                    icon = icon_stink;
                    info = "悪臭状態";
                    break;

                // 狂戦士
                case 17:
                    icon = icon_berserker;
                    info = "狂戦士発動中";
                    break;

                // 沈黙
                case 18:
                    icon = icon_silence;
                    info = "混乱状態";
                    break;

                // 護法壁
                case 20:
                    icon = icon_barrier;
                    info = "護法壁中";
                    break;

                // 双魂
                case 21:
                    icon = icon_rebirth;
                    info = "双魂中";
                    break;

                // 黙想
                case 22:
                    icon = icon_regene_mp;
                    info = "黙想中";
                    break;

                // 呪縛
                case 23:
                    // Kind 2086 further down uses the same texture; only the caption tells the two
                    // apart.
                    icon = icon_debuff;
                    info = "呪縛中";
                    break;

                // 生断
                case 24:
                    icon = icon_regene_stop;
                    info = "生断中";
                    break;

                // 吸収撃
                case 25:
                    icon = icon_absorb;
                    info = "吸収撃中";
                    break;

                // 抗体
                case 26:
                    icon = icon_protect;
                    info = "抗体";
                    break;

                // 衰退
                case 27:
                    // An out-of-range level falls back to 1 instead of clamping to the top. With
                    // three textures, level 5 becomes 1, reads index 0 and shows 衰退中（1）; a level
                    // of 0 or below does the same. The array must hold at least one texture,
                    // because index 0 is read after every reset.
                    if (level <= 0 || level > icons_weaken.Length) level = 1;
                    icon = icons_weaken[level - 1];
                    // The caption shows the level after the reset, not the value stored on the
                    // buff.
                    info = "衰退中（" + level + "）";
                    break;

                // 大打撃確率アップ
                case 28:
                    icon = icon_critical_up;
                    info = "大打撃確率アップ";
                    break;

                // HPバースト
                case 29:
                    icon = icon_hp_burst;
                    info = "最大HPアップ";
                    break;

                // 連弓
                case 31:
                    icon = icon_renyumi;
                    info = "連弓神輿";
                    break;

                // 魂護
                case 30:
                    // Switch cases match by value, so placing 30 after 31 changes nothing.
                    icon = icon_tamashi_mamori;
                    info = "魂護";
                    break;

                // 挺身
                case 33:
                    icon = icon_teishin;
                    info = "挺身";
                    break;

                // 飛翔槍
                case 36:
                    icon = icon_jump_mode;
                    info = "飛翔槍";
                    break;

                // 飛翔
                case 37:
                    icon = icon_invisible;
                    info = "飛翔";
                    break;

                // 耐性変動　attrが-1なら全属性耐性変動
                case 2:
                    // Kind 2 is the resistance family: attr 1, 2 and 3 share the physical
                    // resistance pair, while each element code has its own textures.
                    if (attr == 1)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_resistance_up;
                            info = "物理耐性アップ";
                        }
                        else
                        {
                            icon = icon_physic_resistance_down;
                            info = "物理耐性ダウン";
                        }
                    }
                    if (attr == 2)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_resistance_up;
                            info = "物理耐性アップ";
                        }
                        else
                        {
                            icon = icon_physic_resistance_down;
                            info = "物理耐性ダウン";
                        }
                    }
                    if (attr == 3)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_resistance_up;
                            info = "物理耐性アップ";
                        }
                        else
                        {
                            icon = icon_physic_resistance_down;
                            info = "物理耐性ダウン";
                        }
                    }
                    // Codes 10, 11, 12, 20 and 21 select fire, water, wind, light and dark. Kinds
                    // 2016 and 2083, and EffectPrefabAsset.GetBarrierPrefab, read the same codes
                    // in the same order.
                    if (attr == 10)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up_fire;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down_fire;
                            info = "属性耐性ダウン";
                        }
                    }
                    if (attr == 11)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up_water;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down_water;
                            info = "属性耐性ダウン";
                        }
                    }
                    if (attr == 12)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up_wind;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down_wind;
                            info = "属性耐性ダウン";
                        }
                    }
                    if (attr == 20)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up_light;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down_light;
                            info = "属性耐性ダウン";
                        }
                    }
                    if (attr == 21)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up_dark;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down_dark;
                            info = "属性耐性ダウン";
                        }
                    }
                    // attr -1 is the only code that reaches the general magic resistance pair, so
                    // an element-specific resistance buff never shows it.
                    if (attr == -1)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_resistance_up;
                            info = "属性耐性アップ";
                        }
                        else
                        {
                            icon = icon_magic_resistance_down;
                            info = "属性耐性ダウン";
                        }
                    }
                    // Codes other than 1, 2, 3, 10, 11, 12, 20, 21 and -1 reach this break with no
                    // icon and no caption.
                    break;

                // スキル変化
                case 2005:
                // Three kinds share one icon and caption, so a buff of any of them looks the same.
                case 2077:
                case 2078:
                    icon = icon_change;
                    info = "スキル変化";
                    break;

                // バフスタック_2021
                case 2021:
                    // The same reset-to-1 rule as kind 27: a level of 0, a negative level, or one
                    // beyond the array shows the first texture and （1）.
                    if (level <= 0 || level > icons_stack_buff_2021.Length) level = 1;
                    icon = icons_stack_buff_2021[level - 1];
                    info = "バフスタック_2021（" + level + "）";
                    break;

                // 素戔嗚_バフスタック
                case 2028:
                    // Kind 2028 reads the 2021 array and its bounds, so both kinds depend on that
                    // array being non-empty; only the caption prefix differs.
                    if (level <= 0 || level > icons_stack_buff_2021.Length) level = 1;
                    icon = icons_stack_buff_2021[level - 1];
                    info = "素戔嗚_バフスタック（" + level + "）";
                    break;

                //バフスタック_2024
                case 2024:
                    // Bounded by its own array, so a level that is valid for 2021 can still reset
                    // to 1 here if this array is shorter.
                    if (level <= 0 || level > icons_stack_buff_2024.Length) level = 1;
                    icon = icons_stack_buff_2024[level - 1];
                    info = "バフスタック_2024（" + level + "）";
                    break;

                // 一定ダメージ以下の追加状態異常無効
                case 2038:
                    icon = icon_protect_for_damage;
                    info = "一定ダメージ以下の追加状態異常無効";
                    break;

                // HP半分以下か効果時間終了時回復
                case 2041:
                    icon = icon_heal_delay;
                    info = "HP半分以下か効果時間終了時回復";
                    break;

                // 全体化
                case 2010:
                    icon = icon_all;
                    info = "全体化";
                    break;

                // 精神力変化
                case 2011:
                    // Kind 2011 follows the same up and down pattern on the buff flag, applied to
                    // mind.
                    if (is_buff)
                    {
                        icon = icon_mind_up;
                        info = "精神力上昇";
                    }
                    else
                    {
                        icon = icon_mind_down;
                        info = "精神力低下";
                    }
                    break;

                // 反撃ダメージ上昇
                case 2013:
                    icon = icon_reflection_up;
                    info = "反撃ダメージ上昇";
                    break;

                // 属性防御アップ
                case 2016:
                    // Kind 2016 follows kind 2's layout with defense textures, but it has no attr
                    // -1 branch, so an all-element code shows nothing.
                    if (attr == 1)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_defense_up;
                            info = "防御アップ";
                        }
                        else
                        {
                            icon = icon_physic_defense_down;
                            info = "防御ダウン";
                        }
                    }
                    if (attr == 2)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_defense_up;
                            info = "防御アップ";
                        }
                        else
                        {
                            icon = icon_physic_defense_down;
                            info = "防御ダウン";
                        }
                    }
                    if (attr == 3)
                    {
                        if (is_buff)
                        {
                            icon = icon_physic_defense_up;
                            info = "防御アップ";
                        }
                        else
                        {
                            icon = icon_physic_defense_down;
                            info = "防御ダウン";
                        }
                    }
                    if (attr == 10)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_defense_up_fire;
                            info = "属性防御アップ";
                        }
                        else
                        {
                            icon = icon_magic_defense_down_fire;
                            info = "属性防御ダウン";
                        }
                    }
                    if (attr == 11)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_defense_up_water;
                            info = "属性防御アップ";
                        }
                        else
                        {
                            icon = icon_magic_defense_down_water;
                            info = "属性防御ダウン";
                        }
                    }
                    if (attr == 12)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_defense_up_wind;
                            info = "属性防御アップ";
                        }
                        else
                        {
                            icon = icon_magic_defense_down_wind;
                            info = "属性防御ダウン";
                        }
                    }
                    if (attr == 20)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_defense_up_light;
                            info = "属性防御アップ";
                        }
                        else
                        {
                            icon = icon_magic_defense_down_light;
                            info = "属性防御ダウン";
                        }
                    }
                    if (attr == 21)
                    {
                        if (is_buff)
                        {
                            icon = icon_magic_defense_up_dark;
                            info = "属性防御アップ";
                        }
                        else
                        {
                            icon = icon_magic_defense_down_dark;
                            info = "属性防御ダウン";
                        }
                    }
                    break;

                // 一定時間HPが1以下にならない
                case 2048:
                    icon = icon_undead;
                    info = "一定時間HPが1以下にならない";
                    break;

                // 火傷
                case 2050:
                    icon = icon_burn;
                    info = "火傷";
                    break;

                // 凍結
                case 2051:
                    icon = icon_frozen;
                    info = "凍結";
                    break;

                // 逆風
                case 2052:
                    icon = icon_adverse_wind;
                    info = "逆風";
                    break;

                // 呪詛
                case 2068:
                    icon = icon_curse;
                    info = "呪詛";
                    break;

                // 月読_バフスタック
                case 2065:
                    // The same reset rule as the other stack kinds, bounded by the array reserved
                    // for kind 2065.
                    if (level <= 0 || level > icons_stack_buff_for_shikihime_924.Length) level = 1;
                    icon = icons_stack_buff_for_shikihime_924[level - 1];
                    info = "月読_バフスタック（" + level + "）";
                    break;

                // 疲労
                case 2087:
                    icon = icon_tired;
                    info = "疲労";
                    break;

                // 睡眠
                case 2088:
                    icon = icon_sleep;
                    info = "睡眠";
                    break;

                // 天照_火属性バフ
                case 2071:
                    icon = icon_buff_for_shikihime_926_fire;
                    info = "天照_火属性バフ";
                    break;

                // 天照_光属性バフ
                case 2072:
                    icon = icon_buff_for_shikihime_926_light;
                    info = "天照_光属性バフ";
                    break;

                // 活性
                case 2083:
                    // Only attr decides here; the buff flag is ignored, and any code other than
                    // the five element codes leaves the icon null.
                    if (attr == 10)
                    {
                        icon = icon_fire_activate;
                        info = "活性・火";
                    }
                    if (attr == 11)
                    {
                        icon = icon_water_activate;
                        info = "活性・水";
                    }
                    if (attr == 12)
                    {
                        icon = icon_wind_activate;
                        info = "活性・風";
                    }
                    if (attr == 20)
                    {
                        icon = icon_light_activate;
                        info = "活性・光";
                    }
                    if (attr == 21)
                    {
                        icon = icon_dark_activate;
                        info = "活性・闇";
                    }
                    break;

                // 攻撃対象固定
                case 2086:
                    // Reuses the 呪縛 texture from kind 23 with a different caption.
                    icon = icon_debuff;
                    info = "攻撃対象固定";
                    break;

                // 被ダメージ吸収
                case 2090:
                    icon = icon_damage_drain;
                    info = "被ダメージ吸収";
                    break;

                //伊邪那岐_バフ
                case 2094:
                    // Level is not read, so every stack count shows the same texture.
                    icon = icon_stack_buff_for_hyper_mode;
                    info = "伊邪那岐_バフ";
                    break;

                //ハイパーモード
                case 2095:
                    icon = icon_hyper_mode;
                    info = "ハイパーモード";
                    break;

                //オーバーヒート
                case 2096:
                    icon = icon_hyper_mode_over_heat;
                    info = "オーバーヒート";
                    break;

                //無敵
                case 2097:
                    icon = icon_invincible;
                    info = "無敵";
                    break;

                //被回復量上昇
                case 2100:
                    // Buff true means healing received rises; false means it falls.
                    if (is_buff)
                    {
                        icon = icon_heal_benefit_up;
                        info = "被回復量上昇";
                    }
                    else
                    {
                        icon = icon_heal_benefit_down;
                        info = "被回復量低下";
                    }
                    break;

                //神霊強化バフ
                case 9999:
                    icon = icon_easy_mode;
                    info = "神霊強化";
                    break;

                default:
                    // An unknown kind is logged under the tag Error and the method still returns
                    // normally, with a null texture and an empty caption, so callers must cope
                    // with a null icon.
                    Debug.unityLogger.LogError("Error", "not found ability_kind:" + buff.ability_kind);
                    break;
            }
            // Only the texture is returned; the caption travels back through the out parameter.
            return icon;
        }

    }
}
