/*
 * Defines the integer codes that classify an active ability's effect. It sorts those codes into
 * four category arrays and maps them to Japanese display labels and to target-scope labels. The
 * kind codes are plain int constants, so any int can reach code that reads them. Membership in a
 * category is decided only by the arrays, and the label lookup falls back to the number itself.
 * ability_kind_label reads the private kind_label table, while the arrays and kind_target are
 * public static data for other code to query. All of this data is built once during static
 * initialization, and the class holds no per-instance state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Jalriren.VO {
    /// <summary>
    /// Only static members and constants are declared, so an instance carries no data and
    /// everything is reached through the type name. The const fields are compile-time values that
    /// get copied into code compiled against them, so changing one only takes effect in that code
    /// once it is rebuilt.
    /// </summary>
    public class ActiveAbilityDef {

        /* ability_kind */
        public const int ABILITY_KIND_NONE = 0;                                         /* なし */
        /// <summary>
        /// Kind codes are not contiguous: the low range runs from 0 to 37 with gaps, the combined
        /// kinds start at 1001, most later kinds sit between 2001 and 2100, and 9999 stands alone.
        /// Because these are plain ints, the compiler does not reject an unknown code. A value that
        /// also matches a CHARGE_TYPE constant, such as 0 for both ABILITY_KIND_NONE and
        /// CHARGE_TYPE_NORMAL, is accepted in either place without complaint.
        /// </summary>
        public const int ABILITY_KIND_ATTACK = 1;                                   /* 通常攻撃 */
        public const int ABILITY_KIND_TOLERANCE = 2;                                    /* 耐性 */
        public const int ABILITY_KIND_HEAL = 3;                                     /* 回復 */
        public const int ABILITY_KIND_DRAIN = 4;                                    /* 吸収 */
        public const int ABILITY_KIND_COVER = 5;                                    /* 保護 */
        public const int ABILITY_KIND_PROVOKE = 6;                                  /* 挑発 */
        public const int ABILITY_KIND_REGEN = 7;                                    /* 再生 */
        public const int ABILITY_KIND_HASTE = 8;                                    /* 加速 */
        public const int ABILITY_KIND_COUNTER = 9;                                  /* 反撃 */
        public const int ABILITY_KIND_OFFENSE = 10;                                 /* オフェンス */
        public const int ABILITY_KIND_RAISE = 11;                                       /* 起死 */
        public const int ABILITY_KIND_POISON = 12;                                  /* 毒 */
        public const int ABILITY_KIND_DETOXIFY = 13;                                    /* 解毒 */
        public const int ABILITY_KIND_STUN = 14;                                    /* 石化 */
        public const int ABILITY_KIND_STINK = 15;                                       /* 悪臭 */
        public const int ABILITY_KIND_CURE_STINK = 16;                                  /* 浄化 */
        public const int ABILITY_KIND_BERSERKER = 17;                                   /* 我忘 */
        public const int ABILITY_KIND_SILENCE = 18;                                 /* 沈黙 */
        public const int ABILITY_KIND_TAUNT = 19;                                       /* 敵視 */
        public const int ABILITY_KIND_SKIN = 20;                                    /* 護法 */
        public const int ABILITY_KIND_REVIVE = 21;                                  /* 双魂 */
        public const int ABILITY_KIND_REFRESH = 22;                                 /* 黙想 */
        public const int ABILITY_KIND_BIND = 23;                                    /* 呪縛 */
        public const int ABILITY_KIND_ANTI_REGENE = 24;                                 /* 生断 */
        public const int ABILITY_KIND_BLOODBUS = 25;                                    /* 吸収撃 */
        public const int ABILITY_KIND_PROTECT = 26;                                 /* 抗体 */
        public const int ABILITY_KIND_WEAKEN = 27;                                  /* 衰退 */
        public const int ABILITY_KIND_CRITICAL_UP = 28;                                 /* 大打撃 */
        public const int ABILITY_KIND_HP_BURST = 29;                                    /* 最大HP上昇 */
        /// <summary>
        /// TAMASHI_MAMORI, RENYUMI and TEISHIN each have a kind_label entry, but none of them
        /// appears in any of the four category arrays, so every category check for them is false.
        /// </summary>
        public const int ABILITY_KIND_TAMASHI_MAMORI = 30;                              /* 魂護 */
        public const int ABILITY_KIND_RENYUMI = 31;                                     /* 連弓神輿 */
        /// <summary>
        /// No constant here uses 32, 34 or 35: TEISHIN jumps from 31 to 33, and JUMP_MODE follows
        /// at 36.
        /// </summary>
        public const int ABILITY_KIND_TEISHIN = 33;                                     /* 挺身の構え */
        public const int ABILITY_KIND_JUMP_MODE = 36;                               /* 飛翔状態 */
        public const int ABILITY_KIND_INVISIBLE = 37;                               /* 透明化 */
        /// <summary>
        /// Each of the 1001 to 1003 kinds pairs two effects. RESIST_AND_TAUNT and
        /// RESIST_AND_PROTECT are in BUFF_ABILITY_KIND_LIST, while SPEED_AND_ATTACK is in
        /// ATTACK_ABILITY_KIND_LIST, so the name does not fix the category.
        /// </summary>
        public const int ABILITY_KIND_RESIST_AND_TAUNT = 1001;                          /* 耐性上昇＋挑発 */
        public const int ABILITY_KIND_RESIST_AND_PROTECT = 1002;                    /* 耐性上昇＋抗体 */
        public const int ABILITY_KIND_SPEED_AND_ATTACK = 1003;                      /* 速度変化＋攻撃 */
        public const int ABILITY_KIND_DRAIN_AND_CURE = 2001;                            /* 吸収＋治療 */
        public const int ABILITY_KIND_ATTACK_AND_MAGICAL_UP = 2002;                     /* 攻撃＋魔法攻撃力上昇 */
        /// <summary>
        /// Despite the ATTACK prefix, this kind is listed in HEAL_ABILITY_KIND_LIST and not in
        /// ATTACK_ABILITY_KIND_LIST, and so is ATTACK_AND_ALL_HEAL (2014). Code that checks
        /// category through the arrays treats both of them as heals.
        /// </summary>
        public const int ABILITY_KIND_ATTACK_AND_HEAL = 2003;                       /* 緑化の法 */
        public const int ABILITY_KIND_PHYSICAL_OFFENSE = 2004;                          /* 攻撃＋攻撃力強化 (蛇腹剣) */
        /// <summary>
        /// MODE is grouped in BUFF_ABILITY_KIND_LIST and has a kind_label entry.
        /// </summary>
        public const int ABILITY_KIND_MODE = 2005;                              /* スキル変化 */
        public const int ABILITY_KIND_ATTACK_AND_STUN = 2006;                       /* 反撃の黒衣 ( 攻撃＋石化 ) */
        public const int ABILITY_KIND_ATTACK_AND_SPEED = 2007;                      /* 攻撃＋素早さ上昇(石化状態延長) */
        public const int ABILITY_KIND_OFFENCE_AND_RESIST = 2008;                        /* 攻撃変換 + 耐性変換 全属性 */
        public const int ABILITY_KIND_RANDOM_ATTACK = 2009;                         /* 武術の構え ( 乱れ雪月花 ) */
        /// <summary>
        /// ATTACK_ALL (2010) is grouped in BUFF_ABILITY_KIND_LIST, as are ATTACK_AND_DEFENSE (2015)
        /// and PHYSICAL_OFFENSE (2004). A name containing ATTACK is therefore no guide to which
        /// array holds a kind.
        /// </summary>
        public const int ABILITY_KIND_ATTACK_ALL = 2010;                                /* 全体攻撃 ( 薙払うは月など ) */
        public const int ABILITY_KIND_MIND = 2011;                              /* 精神ダウン */
        public const int ABILITY_KIND_MP_HEAL = 2012;                               /* MP回復 */
        public const int ABILITY_KIND_REFLECTION_RATIO_UP = 2013;                       /* 反撃ダメージを強化する ( 天津甕星 ) */
        public const int ABILITY_KIND_ATTACK_AND_ALL_HEAL = 2014;                       /* 攻撃 + 全体HP回復  */
        public const int ABILITY_KIND_ATTACK_AND_DEFENSE = 2015;                        /* 攻撃＋物理防御力上昇 ( 鴝鵒、岩融 ) */
        public const int ABILITY_KIND_DEFENSE = 2016;                       /* 物理防御力上昇 ( 岩融 ) */
        public const int ABILITY_KIND_ATTACK_AND_RESIST = 2017;                         /* 乾坤一擲  (火属性ダメージ増加、全体殴るので6人分のバフを引きます) */
        public const int ABILITY_KIND_HEAL_AND_MP_HEAL = 2018;                      /* HP回復とMP回復 */
        public const int ABILITY_KIND_MAX_HP_DEPENDENT_ATTACK = 2019;                   /* 最大HP依存攻撃ダメージ */
        public const int ABILITY_KIND_ATTACK_AND_MAGICAL_UP_ALLY = 2020;                /* アクティブスキル攻撃+味方魔法攻撃力上昇バフ */
        public const int ABILITY_KIND_ATTACK_AND_STACK_FOR_ADDITIONAL_DAMAGE = 2021;    /* 攻撃＋スタック(3回目で追加ダメージ） */
        public const int ABILITY_KIND_SKIN_AND_REGENE = 2022;               /* 護法壁＋再生 */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_STUN = 2023;                  /* 対象の石化時にダメージが上昇する ( 降りまく翠雨 ) */
        public const int ABILITY_KIND_ATTACK_BY_CRITIAL_COUNT = 2024;                   /* 退魔の夜闇 */
        public const int ABILITY_KIND_ATTACK_AND_USE_MAGICAL_BUFF = 2025;               /* 魔法攻撃力上昇バフを消費する */
        public const int ABILITY_KIND_ATTACK_AND_OFFENSE_WHEN_POISON = 2026;                /* 毒時のみ攻撃力を変化させる(移し香)　*/
        public const int ABILITY_KIND_HEAL_AND_PARTIAL_CURE = 2027;                 /* 回復＋石化解除＋毒解除 */
        public const int ABILITY_KIND_BUFF_FOR_SHIKIHIME_916 = 2028;                    /* 素戔嗚-濁流」の活性化スキル用 */
        public const int ABILITY_KIND_ATTACK_AND_PHYSICAL_UP_IF_THIRD_TIME = 2029;  /* 攻撃+3回目に物理攻撃力上昇。「武の極意 13502」で使う。 */
        public const int ABILITY_KIND_ATTACK_AND_SPEED_IF_THIRD_TIME = 2030;    /* 攻撃＋速度変化（3回目） */
        public const int ABILITY_KIND_ENHANCED_ATTACK_IF_THIRD_TIME = 2031; /* 3回目のみダメージ増加攻撃 */
        public const int ABILITY_KIND_ATTACK_AND_ONE_HEAL = 2032;   /* 攻撃＋単体回復 */
        public const int ABILITY_KIND_ATTACK_AND_CURE = 2033;   /* 攻撃＋状態異常回復（自分） */
        public const int ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_ATTR = 2034;  /* 攻撃＋「次の●属性攻撃を強わ化」 */
        public const int ABILITY_KIND_ATTACK_AND_OFFENSE_DRAIN = 2035; /* 攻撃＋敵の攻撃力を下げ、自分の攻撃力があがる */
        public const int ABILITY_KIND_SKIN_BY_DEFENSE = 2036;   /* 物理防御力・魔法防御力に依存するバリア */
        public const int ABILITY_KIND_ATTACK_AND_DECRESE_HATE_ALLY = 2037; /* 攻撃＋自討伐隊の敵視を減らす */
        public const int ABILITY_KIND_PROTECT_FOR_DAMAGE = 2038;    /* 指定したダメージ以下の場合、追加効果を無効化（状態異常効果） */
        public const int ABILITY_KIND_ATTACK_AND_PROTECT_FOR_DAMAGE = 2039; /* 攻撃+追加ダメージ効果無効（状態異常効果） */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_RESIST_DOWN = 2040;   /* 攻撃+耐性ダウン時ダメージ上昇 */
        public const int ABILITY_KIND_HEAL_DELAY_OR_HALF = 2041;    /* HP半分以下に回復 or 効果時間終了時回復 */
        public const int ABILITY_KIND_ATTACK_AND_SPEED_DRAIN = 2042;    /* 攻撃と敵速度低下と自速度上昇。2040から名称変更＆ability_kind変更。 */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_SPEED_UP = 2043;  /* 敵に速度上昇状態時に攻撃増加（特殊攻撃回数追加） */
        public const int ABILITY_KIND_ATTACK_BY_ATTACK_COUNT = 2044;    /* 連演斬 */
        public const int ABILITY_KIND_ATTACK_AND_OFFENSE_AND_POISON = 2045; /* 連撃火竜槍 */
        public const int ABILITY_KIND_ATTACK_AND_OPTIMUM_OFFENSE_BUFF = 2046;   /* 終の型 ( 864年 ) */
        public const int ABILITY_KIND_ATTACK_AND_USE_PHYSICAL_BUFF = 2047;  /* 物理攻撃力上昇バフ消費攻撃 */
        /// <summary>
        /// UNDEAD is in BUFF_ABILITY_KIND_LIST and has a kind_label entry, so it resolves to text
        /// rather than to its number.
        /// </summary>
        public const int ABILITY_KIND_UNDEAD = 2048;    /* 一定時間HPが1以下にならない */
        public const int ABILITY_KIND_ATTACK_AND_EXTEND_DEBUFF = 2049;  /* 攻撃＋デバフ延長（bb_extend_time） */
        public const int ABILITY_KIND_BURN = 2050;  /* 火傷 */
        public const int ABILITY_KIND_FROZEN = 2051;    /* 凍結 */
        public const int ABILITY_KIND_ADVERSE_WIND = 2052;  /* 逆風 */
        public const int ABILITY_KIND_ATTACK_BY_FIRE_ATTACK_COUNT = 2053;   /* 燎原の火の回数に依存するダメージ（闘牛：稲光） */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_MAGICAL_UP = 2054;   /* 魔法攻撃力上昇状態時に攻撃増加（特殊攻撃回数追加） */
        public const int ABILITY_KIND_ATTACK_AND_MP_HEAL_ALLY_WHEN_MAGICAL_UP = 2055;  /* 魔法攻撃力上昇時MP回復攻撃（命の雷・味方討伐隊） */
        public const int ABILITY_KIND_HP_MP_REGENE_AND_RESIST = 2056;   /* HPMPリジェネと耐性変化 */

        public const int ABILITY_KIND_ATTACK_ENSURE_CRITICAL = 2057; /* 確定クリティカル攻撃 */
        public const int ABILITY_KIND_ATTACK_BY_WEAKNESS_ATTRIBUTE = 2058;  /*弱点属性攻撃*/
        public const int ABILITY_KIND_HP_BURST_BY_REVISION_STATUS = 2059;   /* ステータス参照最大HP上昇 */
        public const int ABILITY_KIND_HASTE_RECAST = 2060;  /* リキャスト短縮 */

        public const int ABILITY_KIND_ATTACK_AND_CERTAINLY_STUN = 2061; /* 確定石化攻撃 */
        public const int ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_DEBUFF = 2062; /* 攻撃+自身の次に使用するデバフを強化 */

        public const int ABILITY_KIND_HEAL_EFFECTIVE_IF_FULL_MOON = 2063; /* 回復強化（満月バフが存在する場合のみ） */
        public const int ABILITY_KIND_SKIN_EFFECTIVE_IF_FULL_MOON = 2064; /* バリア強化（満月バフが存在する場合のみ） */
        /// <summary>
        /// BUFF_FOR_SHIKIHIME_924 has a label in kind_label but appears in none of the four
        /// category arrays, and the same holds for the two BUFF_FOR_SHIKIHIME_926 kinds. Of these
        /// numbered kinds, only BUFF_FOR_SHIKIHIME_916 is in BUFF_ABILITY_KIND_LIST. A search of
        /// all four arrays for 2065 therefore finds nothing.
        /// </summary>
        public const int ABILITY_KIND_BUFF_FOR_SHIKIHIME_924 = 2065; /* 「月砕-白銀」の活性化スキル用定数定義 */

        public const int ABILITY_KIND_ATTACK_AND_POISON = 2066;    /* 攻撃＋毒 */
        public const int ABILITY_KIND_ATTACK_AND_DEFENSE_IF_OFFENSE_DOWN = 2067; /* 攻撃と物理・魔法攻撃力低下時に物理・魔法防御力「変化」 */

        public const int ABILITY_KIND_CURSE = 2068; /* 呪詛（攻撃力・防御力ダウン） */

        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_LAST_USE = 2069;  /* 他のスキルがリキャスト中のとき追加ダメージ攻撃 */

        public const int ABILITY_KIND_ATTACK_AND_HASTE_RECAST_WITH_ATTR = 2070;  /* 攻撃属性の天照バフを付与し、指定属性を持つスキルのリキャスト短縮する攻撃（鳴動 燗鉄） */

        public const int ABILITY_KIND_BUFF_FOR_SHIKIHIME_926_FIRE = 2071; /* 『天照-陽光』の火属性活性化スキル用定数定義 */
        public const int ABILITY_KIND_BUFF_FOR_SHIKIHIME_926_LIGHT = 2072; /* 『天照-陽光』の光属性活性化スキル用定数定義 */

        public const int ABILITY_KIND_ATTACK_BY_FIRE_AND_LIGHT_BUFF = 2073; /* 火・光属性バフ数依存ダメージ（火光一閃 神雅赫灼） */

        public const int ABILITY_KIND_HEAL_EFFECTIVE_BY_HP_RATIO = 2074; /* HP回復、ただし、対象のHP割合が高いほど回復量が多い（浴槽） */

        public const int ABILITY_KIND_RESIST_UP_AND_OFFENSE_UP = 2075; /* 耐性アップ・攻撃アップ（境界変容/13707 退魔） */
        public const int ABILITY_KIND_ALL_CURE = 2076; /* 全体石化・毒解除 (疲労への対処) */
        /// <summary>
        /// SKIN_AND_SWITCH_AND_RECAST_RESET is grouped with the buffs, while the neighbouring
        /// DELAY_HEAL_AND_SWITCH (2078) is grouped with the heals. Neither has a kind_label entry,
        /// so both display as their digits.
        /// </summary>
        public const int ABILITY_KIND_SKIN_AND_SWITCH_AND_RECAST_RESET = 2077; /* スキル変化＋バリア上昇（襲のお傍に） */
        public const int ABILITY_KIND_DELAY_HEAL_AND_SWITCH = 2078; /* 遅延回復＋スキル変化（襲の夢まぼろし） */
        public const int ABILITY_KIND_ATTACK_ENHANCE_NEXT_ATTR_IF_SPEED_UP = 2079;	/* 攻撃 + 速度上昇時、「次の光属性攻撃」を強化（天照-天慶） */

        public const int ABILITY_KIND_ACTIVATE_WITH_SELF = 2080; /* 本体のアクティベート */
        public const int ABILITY_KIND_ATTACK_AND_DRAIN_IF_DARK_ACTIVATE = 2081; /* 攻撃と闇属性の本体が存在するときのみ自己回復（月読-小望月/13708） */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_IF_DARK_ACTIVATE = 2082; /* 闇属性アクティベート効果内の特殊攻撃（月読-小望月/13008） */

        /// <summary>
        /// ACTIVATE (2083) has neither a kind_label entry nor a place in any category array.
        /// ability_kind_label(2083) therefore returns "2083", and every array check for it is
        /// false.
        /// </summary>
        public const int ABILITY_KIND_ACTIVATE = 2083; /* アクティベートスキル（月読-小望月/13008用の敵バフ用） */
        /// <summary>
        /// DRAIN_ALLY_ALL is grouped with the attack kinds in ATTACK_ABILITY_KIND_LIST, not with
        /// the heals.
        /// </summary>
        public const int ABILITY_KIND_DRAIN_ALLY_ALL = 2084; /* 全体HP一定割合回復（重奏のリーフノート用） */

        /// <summary>
        /// This kind is in BUFF_ABILITY_KIND_LIST but has no kind_label entry, so its label comes
        /// back as the digits "2085".
        /// </summary>
        public const int ABILITY_KIND_HP_BURST_AND_ENDURANCE_COUNTER = 2085;   /* 最大HP上昇・特殊効果で1度だけ耐える（X-01） */

		public const int ABILITY_KIND_FIX_TARGET = 2086;   /* 狙い澄ます（ターゲット以外を攻撃できなくなる） */
        /// <summary>
        /// TIRED and SLEEP are both in DEBUFF_ABILITY_KIND_LIST and both have kind_label entries.
        /// </summary>
        public const int ABILITY_KIND_TIRED = 2087; /* 疲労 */
        public const int ABILITY_KIND_SLEEP = 2088; /* 睡眠 */
        public const int ABILITY_KIND_ENHANCED_ATTACK_IF_SECOND_TIME = 2089; /* 2回目だけ攻撃力強化 */
        public const int ABILITY_KIND_DAMAGE_DRAIN = 2090; /* ダメージを受けたとき一定割合を回復する */
        public const int ABILITY_KIND_ATTACK_AND_SLEEP = 2091; /* 攻撃+睡眠付与 */
        public const int ABILITY_KIND_ATTACK_AND_FIXED_DAMAGE_IF_OFFENSE_UP = 2092; /* 攻撃力上昇状態で固定ダメージ追加 */
        public const int ABILITY_KIND_ATTACK_EFFECTIVE_BY_OFFENSE_UP = 2093; /* 攻撃力上昇状態でダメージ増加 */
        public const int ABILITY_KIND_ATTACK_AND_HYPER_MODE = 2094; /* 攻撃＋ハイパーモード解除 */
        /// <summary>
        /// ATTACK_AND_HYPER_MODE (2094) is in the attack array. HYPER_MODE and HYPER_MODE_OVER_HEAT
        /// are in no array and have no label, so they display as "2095" and "2096".
        /// </summary>
        public const int ABILITY_KIND_HYPER_MODE = 2095; /* ハイパーモード解除 */
        public const int ABILITY_KIND_HYPER_MODE_OVER_HEAT = 2096; /* ハイパーモードオーバーヒート */
        /// <summary>
        /// INVINCIBLE is in BUFF_ABILITY_KIND_LIST but has no kind_label entry, so it displays as
        /// "2097".
        /// </summary>
        public const int ABILITY_KIND_INVINCIBLE = 2097; /* 無敵 */
        public const int ABILITY_KIND_ENHANCED_ATTACK_IF_FIRST_TIME = 2098;/* 1回目だけ攻撃力強化 */
        /// <summary>
        /// No constant uses 2099; HEAL_BENEFIT continues at 2100.
        /// </summary>
        public const int ABILITY_KIND_HEAL_BENEFIT = 2100;/* 回復量が上昇する */
        /// <summary>
        /// 9999 belongs to none of the category arrays and has no kind_label entry, so a label
        /// lookup returns "9999".
        /// </summary>
        public const int ABILITY_KIND_EASY_MODE_BUFF = 9999; /* 感謝祭イベ限定：常に効果付与される特殊バフ */

        /// <summary>
        /// Turns a kind code into its display text. Because System.Linq is imported, the membership
        /// test on Keys resolves to the LINQ Contains extension, and the indexer then reads the
        /// same key a second time. A code without an entry, whether unknown or negative, falls
        /// through to the number's own string, so a missing key never reaches the indexer. For
        /// example, 14 gives the STUN label from kind_label, and 2086 (FIX_TARGET) gives "2086".
        /// </summary>
        public static string ability_kind_label(int a_ability_kind) {
            if(kind_label.Keys.Contains(a_ability_kind)) {
                return kind_label[a_ability_kind];
            } else {
                // The fallback is the decimal form from int.ToString, so 9999 becomes "9999". A
                // caller can only tell an unlabelled kind from a labelled one by the text being
                // numeric.
                return a_ability_kind.ToString();
            }
        }

        /// <summary>
        /// Lists the kinds treated as attacks; a lookup against it is a linear scan of a plain
        /// array. readonly pins only the array reference, so an element written by any caller
        /// changes the list for every reader. No kind in this array also appears in the buff,
        /// debuff or heal array. Some kinds, such as NONE and CURE_STINK, are in none of the four,
        /// so a check against all four arrays can come back empty.
        /// </summary>
        public static readonly int[] ATTACK_ABILITY_KIND_LIST = { ABILITY_KIND_ATTACK, ABILITY_KIND_SPEED_AND_ATTACK, ABILITY_KIND_DRAIN, ABILITY_KIND_JUMP_MODE, ABILITY_KIND_INVISIBLE, 
                                                                    ABILITY_KIND_ATTACK_AND_MAGICAL_UP, ABILITY_KIND_ATTACK_AND_STUN, ABILITY_KIND_ATTACK_AND_SPEED, ABILITY_KIND_RANDOM_ATTACK, ABILITY_KIND_ATTACK_AND_RESIST, 
                                                                    ABILITY_KIND_MAX_HP_DEPENDENT_ATTACK, ABILITY_KIND_ATTACK_AND_MAGICAL_UP_ALLY, ABILITY_KIND_ATTACK_AND_STACK_FOR_ADDITIONAL_DAMAGE,
                                                                    ABILITY_KIND_ATTACK_EFFECTIVE_IF_STUN, ABILITY_KIND_ATTACK_BY_CRITIAL_COUNT, ABILITY_KIND_ATTACK_AND_USE_MAGICAL_BUFF, 
                                                                    ABILITY_KIND_ATTACK_AND_OFFENSE_WHEN_POISON, 
                                                                    ABILITY_KIND_ATTACK_AND_PHYSICAL_UP_IF_THIRD_TIME, ABILITY_KIND_ATTACK_AND_SPEED_IF_THIRD_TIME, ABILITY_KIND_ENHANCED_ATTACK_IF_THIRD_TIME, 
                                                                    ABILITY_KIND_ATTACK_AND_ONE_HEAL, ABILITY_KIND_ATTACK_AND_CURE, ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_ATTR, ABILITY_KIND_ATTACK_AND_OFFENSE_DRAIN,
                                                                    ABILITY_KIND_ATTACK_AND_DECRESE_HATE_ALLY, ABILITY_KIND_ATTACK_AND_PROTECT_FOR_DAMAGE, ABILITY_KIND_ATTACK_EFFECTIVE_IF_RESIST_DOWN, 
                                                                    ABILITY_KIND_ATTACK_AND_SPEED_DRAIN, ABILITY_KIND_ATTACK_EFFECTIVE_IF_SPEED_UP, ABILITY_KIND_ATTACK_BY_ATTACK_COUNT, 
                                                                    ABILITY_KIND_ATTACK_AND_OFFENSE_AND_POISON, ABILITY_KIND_ATTACK_AND_OPTIMUM_OFFENSE_BUFF, ABILITY_KIND_ATTACK_AND_USE_PHYSICAL_BUFF, 
                                                                    ABILITY_KIND_ATTACK_AND_EXTEND_DEBUFF, ABILITY_KIND_ATTACK_BY_FIRE_ATTACK_COUNT, ABILITY_KIND_ATTACK_EFFECTIVE_IF_MAGICAL_UP, 
                                                                    ABILITY_KIND_ATTACK_AND_MP_HEAL_ALLY_WHEN_MAGICAL_UP, ABILITY_KIND_ATTACK_ENSURE_CRITICAL, ABILITY_KIND_ATTACK_BY_WEAKNESS_ATTRIBUTE, 
                                                                    ABILITY_KIND_ATTACK_AND_CERTAINLY_STUN, ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_DEBUFF, ABILITY_KIND_ATTACK_AND_POISON,
                                                                    ABILITY_KIND_ATTACK_AND_DEFENSE_IF_OFFENSE_DOWN, ABILITY_KIND_ATTACK_EFFECTIVE_IF_LAST_USE, ABILITY_KIND_ATTACK_AND_HASTE_RECAST_WITH_ATTR, 
                                                                    ABILITY_KIND_ATTACK_BY_FIRE_AND_LIGHT_BUFF, ABILITY_KIND_ATTACK_ENHANCE_NEXT_ATTR_IF_SPEED_UP,
                                                                    ABILITY_KIND_ATTACK_AND_DRAIN_IF_DARK_ACTIVATE, ABILITY_KIND_ATTACK_EFFECTIVE_IF_DARK_ACTIVATE, ABILITY_KIND_DRAIN_ALLY_ALL,
                                                                    ABILITY_KIND_ENHANCED_ATTACK_IF_SECOND_TIME,
                                                                    ABILITY_KIND_ATTACK_AND_SLEEP,
                                                                    ABILITY_KIND_ATTACK_AND_FIXED_DAMAGE_IF_OFFENSE_UP, ABILITY_KIND_ATTACK_EFFECTIVE_BY_OFFENSE_UP,
                                                                    ABILITY_KIND_ATTACK_AND_HYPER_MODE, ABILITY_KIND_ENHANCED_ATTACK_IF_FIRST_TIME
                                                                };

        /// <summary>
        /// Lists the kinds treated as buffs. It includes several kinds whose names start with
        /// ATTACK or suggest a combined attack, such as ATTACK_ALL, ATTACK_AND_DEFENSE,
        /// PHYSICAL_OFFENSE and BLOODBUS. A new kind's array therefore cannot be inferred from its
        /// name.
        /// </summary>
        public static readonly int[] BUFF_ABILITY_KIND_LIST = { ABILITY_KIND_TOLERANCE, ABILITY_KIND_COVER, ABILITY_KIND_PROVOKE, ABILITY_KIND_HASTE, ABILITY_KIND_COUNTER, ABILITY_KIND_OFFENSE, 
                                                                ABILITY_KIND_TAUNT, ABILITY_KIND_SKIN, ABILITY_KIND_PROTECT, ABILITY_KIND_CRITICAL_UP, ABILITY_KIND_HP_BURST, ABILITY_KIND_RESIST_AND_TAUNT,
                                                                ABILITY_KIND_RESIST_AND_PROTECT, ABILITY_KIND_BERSERKER, ABILITY_KIND_BLOODBUS, ABILITY_KIND_PHYSICAL_OFFENSE, ABILITY_KIND_MODE, 
                                                                ABILITY_KIND_OFFENCE_AND_RESIST, ABILITY_KIND_ATTACK_ALL, ABILITY_KIND_REFLECTION_RATIO_UP, ABILITY_KIND_ATTACK_AND_DEFENSE, 
                                                                ABILITY_KIND_DEFENSE, ABILITY_KIND_SKIN_AND_REGENE, ABILITY_KIND_BUFF_FOR_SHIKIHIME_916, ABILITY_KIND_SKIN_BY_DEFENSE,
                                                                ABILITY_KIND_PROTECT_FOR_DAMAGE, ABILITY_KIND_UNDEAD,
                                                                ABILITY_KIND_HP_BURST_BY_REVISION_STATUS, ABILITY_KIND_HASTE_RECAST, ABILITY_KIND_SKIN_EFFECTIVE_IF_FULL_MOON,
                                                                ABILITY_KIND_RESIST_UP_AND_OFFENSE_UP, ABILITY_KIND_SKIN_AND_SWITCH_AND_RECAST_RESET, ABILITY_KIND_ACTIVATE_WITH_SELF,
                                                                ABILITY_KIND_HP_BURST_AND_ENDURANCE_COUNTER,
                                                                ABILITY_KIND_DAMAGE_DRAIN, ABILITY_KIND_INVINCIBLE, ABILITY_KIND_MIND, ABILITY_KIND_HEAL_BENEFIT
                                                                };

        /// <summary>
        /// Lists the kinds treated as debuffs. BURN, FROZEN, ADVERSE_WIND, CURSE, FIX_TARGET, TIRED
        /// and SLEEP are the 2000-range kinds here; the rest are low-range codes below 30.
        /// </summary>
        public static readonly int[] DEBUFF_ABILITY_KIND_LIST = { ABILITY_KIND_POISON, ABILITY_KIND_STUN, ABILITY_KIND_STINK, ABILITY_KIND_STUN, ABILITY_KIND_SILENCE, 
                                                                ABILITY_KIND_BIND, ABILITY_KIND_ANTI_REGENE, ABILITY_KIND_WEAKEN, ABILITY_KIND_BURN, ABILITY_KIND_FROZEN, ABILITY_KIND_ADVERSE_WIND,
																ABILITY_KIND_CURSE, ABILITY_KIND_FIX_TARGET, 							    
                                                                ABILITY_KIND_TIRED, ABILITY_KIND_SLEEP };

        /// <summary>
        /// Lists the kinds treated as heals, including DETOXIFY, RAISE, REVIVE and the mixed
        /// ATTACK_AND_HEAL and ATTACK_AND_ALL_HEAL. DRAIN (4) and DRAIN_ALLY_ALL (2084) are not
        /// here because they sit in the attack array, whereas DRAIN_AND_CURE (2001) is here.
        /// </summary>
        public static readonly int[] HEAL_ABILITY_KIND_LIST = { ABILITY_KIND_HEAL, ABILITY_KIND_REGEN, ABILITY_KIND_RAISE, ABILITY_KIND_DETOXIFY, ABILITY_KIND_REVIVE, 
                                                                ABILITY_KIND_REFRESH, ABILITY_KIND_DRAIN_AND_CURE, ABILITY_KIND_ATTACK_AND_HEAL, ABILITY_KIND_MP_HEAL, ABILITY_KIND_ATTACK_AND_ALL_HEAL, 
                                                                ABILITY_KIND_HEAL_AND_MP_HEAL, ABILITY_KIND_HEAL_AND_PARTIAL_CURE, ABILITY_KIND_HEAL_DELAY_OR_HALF,
                                                                ABILITY_KIND_HP_MP_REGENE_AND_RESIST, ABILITY_KIND_HEAL_EFFECTIVE_IF_FULL_MOON, ABILITY_KIND_HEAL_EFFECTIVE_BY_HP_RATIO,
                                                                ABILITY_KIND_ALL_CURE, ABILITY_KIND_DELAY_HEAL_AND_SWITCH
                                                                };


        /* charge_type */
        public const int CHARGE_TYPE_NORMAL = 0;    /* ターン経過 */
        /// <summary>
        /// Charge types form a separate code space from ability kinds, numbered 0 to 2. Nothing in
        /// this class links a charge type to a kind or checks that a given value is one of these
        /// three.
        /// </summary>
        public const int CHARGE_TYPE_IN_BATTLE = 1; /* 攻撃を受ける毎 */
        public const int CHARGE_TYPE_WAITING = 2;   /* ターン経過しない */

        /// <summary>
        /// Backs ability_kind_label. It is private, only read, and built once by a collection
        /// initializer that calls Add for each pair. A repeated key would therefore throw during
        /// static initialization, and the class's static members would then fail on first use with
        /// TypeInitializationException. Not every constant has an entry:
        /// HP_BURST_AND_ENDURANCE_COUNTER, FIX_TARGET, INVINCIBLE and EASY_MODE_BUFF, among others,
        /// are absent and fall back to their number.
        /// </summary>
        private static Dictionary<int, string> kind_label = new Dictionary<int, string>(){
            {ABILITY_KIND_NONE, "無"},
            {ABILITY_KIND_ATTACK, "攻撃"},
            {ABILITY_KIND_TOLERANCE, "耐性変化"},
            {ABILITY_KIND_HEAL, "体力回復"},
            {ABILITY_KIND_DRAIN, "吸収"},
            {ABILITY_KIND_COVER, "保護"},
            {ABILITY_KIND_PROVOKE, "敵視変化"},
            {ABILITY_KIND_REGEN, "再生"},
            {ABILITY_KIND_HASTE, "速度変化"},
            {ABILITY_KIND_COUNTER, "反撃"},
            {ABILITY_KIND_OFFENSE, "攻撃力変化"},
            {ABILITY_KIND_RAISE, "復活"},
            {ABILITY_KIND_POISON, "毒"},
            {ABILITY_KIND_DETOXIFY, "解毒"},
            {ABILITY_KIND_STUN, "行動停止"},
            {ABILITY_KIND_STINK, "悪臭"},
            {ABILITY_KIND_CURE_STINK, "浄化"},
            {ABILITY_KIND_BERSERKER, "我忘"},
            {ABILITY_KIND_SILENCE, "沈黙"},
            {ABILITY_KIND_TAUNT, "敵視最大"},
            {ABILITY_KIND_SKIN, "護法壁"},
            {ABILITY_KIND_REVIVE, "双魂"},
            {ABILITY_KIND_REFRESH, "黙想"},
            {ABILITY_KIND_BIND, "呪縛"},
            {ABILITY_KIND_ANTI_REGENE, "生断"},
            {ABILITY_KIND_BLOODBUS, "吸収撃"},
            {ABILITY_KIND_PROTECT, "抗体"},
            {ABILITY_KIND_WEAKEN, "衰退"},
            {ABILITY_KIND_CRITICAL_UP, "大打撃率変化"},
            {ABILITY_KIND_HP_BURST, "最大HP上昇"},
            {ABILITY_KIND_TAMASHI_MAMORI, "魂護"},
            {ABILITY_KIND_RENYUMI, "連弓神輿"},
            {ABILITY_KIND_TEISHIN, "挺身の構え"},
            {ABILITY_KIND_JUMP_MODE, "飛翔槍"},
            {ABILITY_KIND_INVISIBLE, "飛翔"},
            {ABILITY_KIND_RESIST_AND_TAUNT, "耐性上昇・敵視上昇"},
            {ABILITY_KIND_RESIST_AND_PROTECT, "耐性上昇・抗体"},
            {ABILITY_KIND_SPEED_AND_ATTACK, "速度上昇・攻撃"},
            {ABILITY_KIND_DRAIN_AND_CURE, "吸収・治療"},
            {ABILITY_KIND_ATTACK_AND_MAGICAL_UP, "攻撃・魔法攻撃力上昇"},
            {ABILITY_KIND_ATTACK_AND_HEAL, "攻撃・回復"},
            {ABILITY_KIND_PHYSICAL_OFFENSE, "攻撃・攻撃力強化"},
            {ABILITY_KIND_MODE, "スキル変化"},
            {ABILITY_KIND_ATTACK_AND_STUN, "攻撃・行動停止"},
            {ABILITY_KIND_ATTACK_AND_SPEED, "攻撃・速度変化"},
            {ABILITY_KIND_OFFENCE_AND_RESIST, "攻撃変化・耐性変化"},
            {ABILITY_KIND_RANDOM_ATTACK, "ランダム攻撃"},
            {ABILITY_KIND_ATTACK_ALL, "全体化"},
            {ABILITY_KIND_MIND, "精神ダウン"},
            {ABILITY_KIND_MP_HEAL, "MP回復"},
            {ABILITY_KIND_REFLECTION_RATIO_UP, "反撃ダメージ上昇"},
            {ABILITY_KIND_ATTACK_AND_ALL_HEAL, "攻撃・全体回復"},
            {ABILITY_KIND_ATTACK_AND_DEFENSE, "攻撃・防御力変化"},
            {ABILITY_KIND_DEFENSE, "防御力変化"},
            {ABILITY_KIND_ATTACK_AND_RESIST, "攻撃・耐性変化"},
            {ABILITY_KIND_HEAL_AND_MP_HEAL, "HP回復・MP回復"},
            {ABILITY_KIND_MAX_HP_DEPENDENT_ATTACK, "最大HP割合固定ダメージ"},
            {ABILITY_KIND_ATTACK_AND_MAGICAL_UP_ALLY, "攻撃・自討伐隊魔法攻撃力上昇"},
            {ABILITY_KIND_ATTACK_AND_STACK_FOR_ADDITIONAL_DAMAGE, "攻撃・バフスタック(3回目で追加ダメージ)"},
            {ABILITY_KIND_SKIN_AND_REGENE, "護法壁・再生"},
            {ABILITY_KIND_ATTACK_EFFECTIVE_IF_STUN, "石化時大ダメージ攻撃"},
            {ABILITY_KIND_ATTACK_BY_CRITIAL_COUNT, "クリティカル数参照攻撃"},
            {ABILITY_KIND_ATTACK_AND_USE_MAGICAL_BUFF, "魔法攻撃力上昇バフ消費攻撃"},
            {ABILITY_KIND_ATTACK_AND_OFFENSE_WHEN_POISON, "攻撃と毒時のみ攻撃力「変化」"},
            {ABILITY_KIND_HEAL_AND_PARTIAL_CURE, "回復と石化・毒・沈黙解除"},
            {ABILITY_KIND_BUFF_FOR_SHIKIHIME_916, "素戔嗚バフ"},
            {ABILITY_KIND_ATTACK_AND_PHYSICAL_UP_IF_THIRD_TIME, "攻撃と3回目のみ物理攻撃力上昇"},
            {ABILITY_KIND_ATTACK_AND_SPEED_IF_THIRD_TIME, "攻撃と3回目のみ素早さ「変化」"},
            {ABILITY_KIND_ENHANCED_ATTACK_IF_THIRD_TIME, "3回目のみダメージ増加攻撃"},
            {ABILITY_KIND_ATTACK_AND_ONE_HEAL, "攻撃と単体回復"},
            {ABILITY_KIND_ATTACK_AND_CURE, "攻撃と自己状態異常回復"},
            {ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_ATTR, "攻撃と次の特定属性攻撃強化"},
            {ABILITY_KIND_ATTACK_AND_OFFENSE_DRAIN, "攻撃と敵攻撃力低下と自攻撃力上昇"},
            {ABILITY_KIND_SKIN_BY_DEFENSE, "防御力参照バリア"},
            {ABILITY_KIND_ATTACK_AND_DECRESE_HATE_ALLY, "攻撃と自討伐隊敵視減少"},
            {ABILITY_KIND_PROTECT_FOR_DAMAGE, "一定ダメージ以下の追加状態異常無効"},
            {ABILITY_KIND_ATTACK_AND_PROTECT_FOR_DAMAGE, "攻撃と追加状態異常無効"},
            {ABILITY_KIND_ATTACK_EFFECTIVE_IF_RESIST_DOWN, "属性耐性低下時ダメージ増加攻撃"},
            {ABILITY_KIND_HEAL_DELAY_OR_HALF, "HP半分以下か効果時間終了時回復"},
            {ABILITY_KIND_ATTACK_AND_SPEED_DRAIN, "攻撃と敵速度低下と自速度上昇"},
            {ABILITY_KIND_ATTACK_EFFECTIVE_IF_SPEED_UP, "速度上昇時攻撃回数増加攻撃"},
            {ABILITY_KIND_ATTACK_BY_ATTACK_COUNT, "攻撃回数参照攻撃"},
            {ABILITY_KIND_ATTACK_AND_OFFENSE_AND_POISON, "攻撃と攻撃力「変化」と毒"},
            {ABILITY_KIND_ATTACK_AND_OPTIMUM_OFFENSE_BUFF, "攻撃と自身に最適な攻撃力上昇バフ"},
            {ABILITY_KIND_ATTACK_AND_USE_PHYSICAL_BUFF, "物理攻撃力上昇バフ消費攻撃"},
            {ABILITY_KIND_UNDEAD, "一定時間HPが1以下にならない"},
            {ABILITY_KIND_ATTACK_AND_EXTEND_DEBUFF, "攻撃とデバフ延長"},
            {ABILITY_KIND_BURN, "火傷"},
            {ABILITY_KIND_FROZEN, "凍結"},
            {ABILITY_KIND_ADVERSE_WIND, "逆風"},
            {ABILITY_KIND_ATTACK_BY_FIRE_ATTACK_COUNT, "火属性攻撃回数参照攻撃"},
            {ABILITY_KIND_ATTACK_EFFECTIVE_IF_MAGICAL_UP, "魔法攻撃力上昇時攻撃回数増加攻撃"},
            {ABILITY_KIND_ATTACK_AND_MP_HEAL_ALLY_WHEN_MAGICAL_UP, "魔法攻撃力上昇時MP回復攻撃(自討伐隊)"},
            {ABILITY_KIND_HP_MP_REGENE_AND_RESIST, "HPMPリジェネと耐性変化"},
            {ABILITY_KIND_ATTACK_ENSURE_CRITICAL, "確定クリティカル攻撃"},
            {ABILITY_KIND_ATTACK_BY_WEAKNESS_ATTRIBUTE, "弱点属性攻撃"},
            {ABILITY_KIND_HP_BURST_BY_REVISION_STATUS, "ステータス参照最大HP上昇"},
            {ABILITY_KIND_HASTE_RECAST, "リキャスト短縮"},
            {ABILITY_KIND_ATTACK_AND_CERTAINLY_STUN, "攻撃と確定石化"},
            {ABILITY_KIND_ATTACK_AND_ENHANCE_NEXT_DEBUFF, "攻撃と次のデバフ強化"},
            {ABILITY_KIND_HEAL_EFFECTIVE_IF_FULL_MOON, "満月バフのとき2倍のHP回復"},
            {ABILITY_KIND_SKIN_EFFECTIVE_IF_FULL_MOON, "満月バフのとき2倍のバリア"},
            {ABILITY_KIND_BUFF_FOR_SHIKIHIME_924, "月読バフ"},
            {ABILITY_KIND_ATTACK_AND_POISON, "攻撃と毒"},
            {ABILITY_KIND_ATTACK_AND_DEFENSE_IF_OFFENSE_DOWN, "攻撃と物理・魔法攻撃力低下時に物理・魔法防御力「変化」"},
            {ABILITY_KIND_CURSE, "呪詛"},
            {ABILITY_KIND_ATTACK_EFFECTIVE_IF_LAST_USE, "他のスキルがリキャスト中のとき追加ダメージ攻撃"},
            {ABILITY_KIND_ATTACK_AND_HASTE_RECAST_WITH_ATTR, "攻撃属性の天照バフを付与し、指定属性を持つスキルのリキャスト短縮する攻撃"},
            {ABILITY_KIND_ATTACK_BY_FIRE_AND_LIGHT_BUFF, "火・光属性バフ数依存攻撃"},
            {ABILITY_KIND_BUFF_FOR_SHIKIHIME_926_FIRE, "天照用火属性バフ"},
            {ABILITY_KIND_BUFF_FOR_SHIKIHIME_926_LIGHT, "天照用光属性バフ"},
            {ABILITY_KIND_TIRED, "疲労"},
            {ABILITY_KIND_SLEEP, "睡眠"},
            {ABILITY_KIND_DAMAGE_DRAIN, "被ダメージ一定割合回復"},
        };

        /// <summary>
        /// Maps target codes to display labels. Its keys are bare ints rather than constants from
        /// this class, and 5, 8 and 9 are absent, so reading one of those through the indexer
        /// throws KeyNotFoundException, where TryGetValue would return false. Codes 1 and 6 share
        /// one label, as do 3 and 7, so the text alone cannot tell those pairs apart. The field is
        /// public and not readonly, so any code can add, remove or replace entries, or swap the
        /// whole dictionary.
        /// </summary>
        public static Dictionary<int, string> kind_target = new Dictionary<int, string>(){
            {0, "なし"},
            {1, "味方単体"},
            {2, "自パーティ"},
            {3, "味方全体"},
            {4, "自分"},
            {6, "味方単体"},
            {7, "味方全体"},
            {10, "敵単体"},
            {11, "敵全体"},
        };
    }
}
