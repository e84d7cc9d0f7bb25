/*
 * Master data for enemy groups, plus the DropItem rows and Attack parameters they use. FindBgmPath
 * resolves a group code through App.core.enemyGroupMasterVOs to its bgm_path, and
 * BattleVO.bgm_path reads it there. DropItem resolves its item master lazily from
 * App.core.itemMasters.
 */
using System;
using UniLinq;
using System.Collections.Generic;
using Jalriren.Battle;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.Util;

namespace Jalriren.VO
{
    [Serializable]
    public class EnemyGroupMasterVO
    {
        /// <summary>
        /// Uses TryGetValue, so an unknown code is logged at INFO level and returns null instead of
        /// throwing.
        /// </summary>
        public static string FindBgmPath(int enemyGroupCode)
        {
            EnemyGroupMasterVO enemyGroupMasterVO;
            if (App.core.enemyGroupMasterVOs.TryGetValue(enemyGroupCode, out enemyGroupMasterVO))
            {
                return enemyGroupMasterVO.bgm_path;
            }
            Utils.Log("[areaProxy.FindBgmPath] not found EnemyGroupMasterVO, code:" + enemyGroupCode, Utils.LogLevel.INFO);
            return null;
        }

        public int id;
        public int code;
        public int level;
        public int exp;
        public int money;
        public string bgm_path;
        public List<DropItem> drop_item_array;

        public int base_speed_msec;
        public int base_agility;
        public int diff_agility_msec;
        public int cap_speed_msec;
        public int init_delay_msec;

        public List<int> enemy_unit_codes;

        /// <summary>
        /// True when any drop has drop_type BONUS (2). drop_item_array must not be null, because
        /// Any throws ArgumentNullException on a null source.
        /// </summary>
        public bool hasBonusDropItem()
        {
            return drop_item_array.Any(a => a.drop_type == (int)DropItem.DropType.BONUS);
        }
    }

    [Serializable]
    public class DropItem
    {
        public int item_code;
        public int drop_type;
        public int drop_num;
        public int drop_ratio;

        /// <summary>
        /// TYPE_ORGANIZER, TYPE_COMMON and TYPE_BONUS below are int copies of these values, for
        /// comparing with drop_type without a cast.
        /// </summary>
        public enum DropType
        {
            OWNER = 0,
            MEMBER = 1,
            BONUS = 2
        }
        public const int TYPE_ORGANIZER = (int)DropType.OWNER;
        public const int TYPE_COMMON = (int)DropType.MEMBER;
        public const int TYPE_BONUS = (int)DropType.BONUS;

        /// <summary>
        /// Filled from App.core.itemMasters on the first read and reused; an unknown item_code
        /// throws KeyNotFoundException from the indexer.
        /// </summary>
        private ItemMasterVO _master;
        public ItemMasterVO master
        {
            get
            {
                if (_master == null)
                {
                    _master = App.core.itemMasters[item_code];
                }
                return _master;
            }
        }
    }

    /// <summary>
    /// Serializable attack parameters: power, range and effect name, then ratio and duration pairs
    /// for status effects such as poison, stun, silence, bind and weaken, and the stance settings.
    /// </summary>
    [Serializable]
    public class Attack
    {
        public string name;

        public string kind;
        public int kind_i;
        public int power;

        // ref spec:有効距離？
        public int range;
        public string effect_name;

        public int poison_ratio;
        public int poison_damage;
        public int poison_duration_sec;
        public int poison_dot_per_sec;

        public int stun_ratio;
        public int stun_duration_sec;

        public int stink_ratio;
        public int stink_duration_sec;

        public int silence_ratio;
        public int silence_duration_sec;

        public int knockback_ratio;

        public int bind_ratio;
        public int bind_duration_sec;

        public int weaken_ratio;
        public int weaken_duration_sec;

        public bool stance_ai;
        public int stance_sec;
        public bool stance_stunable;
        public string stance_prepare_name;
    }
}
