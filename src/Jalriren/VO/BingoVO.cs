/*
 * Holds the player's state for one bingo card. It keeps a completed and reward-received timestamp
 * pair for the whole card and for each of the eight lines named in BingoMasterVO.REWARD_PLACE,
 * plus the card's cells and a badge flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Jalriren.Util;

namespace Jalriren.VO
{
    public class BingoVO
    {
        public int bingo_code;
        public DateTime completed_at;
        public DateTime reward_received_at;
        public DateTime left_column_completed_at;
        public DateTime left_column_reward_received_at;
        public DateTime center_column_completed_at;
        public DateTime center_column_reward_received_at;
        public DateTime right_column_completed_at;
        public DateTime right_column_reward_received_at;
        public DateTime top_row_completed_at;
        public DateTime top_row_reward_received_at;
        public DateTime center_row_completed_at;
        public DateTime center_row_reward_received_at;
        public DateTime bottom_row_completed_at;
        public DateTime bottom_row_reward_received_at;
        public DateTime slash_completed_at;
        public DateTime slash_reward_received_at;
        public DateTime backslash_completed_at;
        public DateTime backslash_reward_received_at;

        /// <summary>
        /// Per-cell progress; each BingoCellVO finds its own master by cell code.
        /// </summary>
        public List<BingoCellVO> cells;
        public bool notifyNextBadge = false;
        
        /// <summary>
        /// Looked up in MasterVO.Instance.BingoMasterDic on every read without being kept; a
        /// bingo_code missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        public BingoMasterVO master
        {
            get
            {
                return MasterVO.Instance.BingoMasterDic[bingo_code];
            }
        }
    } // end of class
} // end of namespace
