/*
 * Master record for one emblem type, with lookups into other master tables for its two passive
 * abilities, its production recipe and the item master that supplies its icon. isLowerRankEmblem
 * and maxRank compare this emblem's rank with the lowest and highest ranks among emblems of the
 * same kind. hasShikihime checks the player's units for the emblem's shikihime_code. A
 * shikihime_code of 999 marks the emblem as composing-only, and such emblems count as owned.
 */
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;
using System;

namespace Jalriren.VO
{
    /// <summary>
    /// emblem/index.json
    /// </summary>
    [Serializable]
    public class EmblemMasterVO
    {
        /// <summary>
        /// The shikihime_code value that makes isComposingOnly true.
        /// </summary>
        private const int COMPOSING_ONLY_SHIKIHIME_CODE = 999;

        public int code;
        // 名称
        public string name;
        // 式神コード
        public int shikihime_code;
        // 属性コード
        public int kind;
        // 役職コード
        public int role;
        // 基本ランク
        public int rank;
        // 基本パッシブアビリティコード
        public int normal_passive_ability_code;
        // 役職パッシブアビリティコード
        public int role_passive_ability_code;
        // 合成経験値
        public int composing_exp;

        /// <summary>
        /// Returns null instead of throwing when normal_passive_ability_code is not a key of
        /// PassiveAbilityMasterDic; rolePassiveAbilityVO follows the same rule for
        /// role_passive_ability_code.
        /// </summary>
        public PassiveAbilityMasterVO normalPassiveAbilityVO
        {
            get
            {
                if (MasterVO.Instance.PassiveAbilityMasterDic.Keys.Contains(normal_passive_ability_code))
                {
                    return MasterVO.Instance.PassiveAbilityMasterDic[normal_passive_ability_code];
                }
                else
                {
                    return null;
                }
            }
        }

        public PassiveAbilityMasterVO rolePassiveAbilityVO
        {
            get
            {
                if (MasterVO.Instance.PassiveAbilityMasterDic.Keys.Contains(role_passive_ability_code))
                {
                    return MasterVO.Instance.PassiveAbilityMasterDic[role_passive_ability_code];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The first production master whose emblem_code equals this code, or null; the search runs
        /// again on every read.
        /// </summary>
        public EmblemProductMasterVO productMasterVO
        {
            get
            {
                return MasterVO.Instance.EmblemProductMasterVOs.FirstOrDefault(vo => vo.emblem_code == code);
            }
        }

        /// <summary>
        /// True when no emblem of the same kind has a lower rank, so kind ranks {1, 2, 3} make only
        /// rank 1 true; recomputed on every read.
        /// </summary>
        public bool isLowerRankEmblem
        {
            get
            {
                var masterVOs = MasterVO.Instance.EmblemMasterVOs.Where(vo => vo.kind == kind);
                return masterVOs.Select(vo => vo.rank).Min() == rank;
            }
        }

        public bool isComposingOnly
        {
            get
            {
                return shikihime_code == COMPOSING_ONLY_SHIKIHIME_CODE;
            }
        }

        // 合成素材の紋章はイラストが無くアイコンを使う
        public string asset_bundle_emblem_icon_path
        {
            // Depends on item_master being found; when it is null, reading image_name throws
            // NullReferenceException.
            get
            {
                return AssetBundlePaths.emblem_icon_path + item_master.image_name;
            }
        }

        private ItemMasterVO _item_master;

        public ItemMasterVO item_master
        {
            get
            {
                if (_item_master == null)
                {
                    // Picks the item master of kind EMBLEM whose kind_code equals this emblem's code.
                    // A null result is not cached, so the search repeats.
                    _item_master = App.core.itemMasters.FirstOrDefault(a => a.Value.kind_code == code && a.Value.kind == (int)ItemMasterVO.ITEM_KIND.EMBLEM).Value;
                }
                return _item_master;
            }
        }

        /// <summary>
        /// Composing-only emblems return true without checking units. Otherwise the result is true
        /// when any unit in App.core.unitVOs has this shikihime_code.
        /// </summary>
        public bool hasShikihime
        {
            get
            {
                if (isComposingOnly)
                {
                    return true;
                }
                var unitVOs = App.core.unitVOs;
                return unitVOs.Select(vo => vo.shikihime_code).Contains(shikihime_code);
            }
        }

        /// <summary>
        /// Maps ranks 1 to 5 to display names; indexing with any other rank throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, string> rankNameDic = new Dictionary<int, string>
        {
            { 1, "銅" },
            { 2, "銀" },
            { 3, "金" },
            { 4, "紫" },
            { 5, "虹" }
        };

        /// <summary>
        /// -1 marks maxRank as not yet computed; the highest rank among emblems of the same kind is
        /// then computed once and reused.
        /// </summary>
        private int _maxRank = -1;
        public int maxRank
        {
            get
            {
                if (_maxRank == -1)
                {
                    _maxRank = MasterVO.Instance.EmblemMasterVOs.Where(vo => vo.kind == kind).Select(vo => vo.rank).Max();
                }
                return _maxRank;
            }
        }

        public enum ROLES
        {
            NONE = 0,
            SWORD = 1,
            SPEAR = 2,
            AXE = 3,
            BOW = 4,
            MAGIC = 5,
            HEAL = 6
        }
    }
}
