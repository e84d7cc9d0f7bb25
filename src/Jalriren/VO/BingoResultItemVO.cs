/*
 * Describes one item granted as a bingo result, with its amount and the all_completed_reward flag,
 * and resolves its item master by code.
 */
using UnityEngine;

using Jalriren.Core;
using Jalriren.Util;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
    public class BingoResultItemVO
    {
        public int item_code;
        public int amount;
        public bool all_completed_reward;
        
        /// <summary>
        /// Indexes MasterVO.Instance.ItemMasterDic on every read, so an item_code missing from the
        /// dictionary throws KeyNotFoundException.
        /// </summary>
        public ItemMasterVO itemMaster
        {
            get
            {
                return MasterVO.Instance.ItemMasterDic[item_code];
            }
        }
    } // end of class
} // end of namespace
