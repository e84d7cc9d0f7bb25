/*
 * Master data for one bingo event: its title image, its active period given as strings, its cell
 * masters, and reward item code and amount pairs for the whole card and each of eight lines. The
 * period strings are parsed on each read into beginning_at and end_at, which IsAvailable compares
 * against a given time. The reward fields are gathered once into rewardDataList.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Jalriren.Core;
using Jalriren.Util;
using Jalriren.Core.AssetBundle;

namespace Jalriren.VO
{
    [Serializable]
    public class BingoMasterVO
    {
        public int code;
        public string title;
        public string image_name;
        public string beginning_at_str;
        public string end_at_str;
        public List<BingoCellMasterVO> cells;
        public int reward_item_code;
        public int reward_item_amount;
        public int left_column_reward_item_code;
        public int left_column_reward_item_amount;
        public int center_column_reward_item_code;
        public int center_column_reward_item_amount;
        public int right_column_reward_item_code;
        public int right_column_reward_item_amount;
        public int slash_reward_item_code;
        public int slash_reward_item_amount;
        public int top_row_reward_item_code;
        public int top_row_reward_item_amount;
        public int center_row_reward_item_code;
        public int center_row_reward_item_amount;
        public int bottom_row_reward_item_code;
        public int bottom_row_reward_item_amount;
        public int backslash_reward_item_code;
        public int backslash_reward_item_amount;

        /// <summary>
        /// Built on the first read of rewardDataList and kept afterwards, so later changes to the
        /// reward fields are not picked up.
        /// </summary>
        private List<RewardData> _rewardDataList;

        /// <summary>
        /// The numbering matches positions in rewardDataList, so (int)place indexes that place's
        /// reward; for example, TOP_ROW = 5 selects the top row entry.
        /// </summary>
        public enum REWARD_PLACE
        {
            ALL = 0,
            LEFT_COLUMN = 1,
            CENTER_COLUMN = 2,
            RIGHT_COLUMN = 3,
            SLASH = 4,
            TOP_ROW = 5,
            CENTER_ROW = 6,
            BOTTOM_ROW = 7,
            BACKSLASH = 8
        }

        /// <summary>
        /// Parsed with DateTime.Parse on every read. An empty or null string gives
        /// DateTime.MinValue, leaving no start limit; end_at likewise falls back to
        /// DateTime.MaxValue, leaving no end limit.
        /// </summary>
        public DateTime beginning_at
        {
            get { return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue; }
        }
        public DateTime end_at
        {
            get { return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue; }
        }
        public string image_path
        {
            get { return AssetBundlePaths.bingo_title_path + image_name; }
        }
        /// <summary>
        /// Holds nine entries in REWARD_PLACE order: the whole card first, then the left, center
        /// and right columns, slash, the top, center and bottom rows, and backslash.
        /// </summary>
        public List<RewardData> rewardDataList
        {
            get
            {
                if (_rewardDataList == null)
                {
                    _rewardDataList = new List<RewardData>();
                    _rewardDataList.Add(new RewardData(reward_item_code, reward_item_amount));
                    _rewardDataList.Add(new RewardData(left_column_reward_item_code, left_column_reward_item_amount));
                    _rewardDataList.Add(new RewardData(center_column_reward_item_code, center_column_reward_item_amount));
                    _rewardDataList.Add(new RewardData(right_column_reward_item_code, right_column_reward_item_amount));
                    _rewardDataList.Add(new RewardData(slash_reward_item_code, slash_reward_item_amount));
                    _rewardDataList.Add(new RewardData(top_row_reward_item_code, top_row_reward_item_amount));
                    _rewardDataList.Add(new RewardData(center_row_reward_item_code, center_row_reward_item_amount));
                    _rewardDataList.Add(new RewardData(bottom_row_reward_item_code, bottom_row_reward_item_amount));
                    _rewardDataList.Add(new RewardData(backslash_reward_item_code, backslash_reward_item_amount));
                }
                return _rewardDataList;
            }
        }

        /// <summary>
        /// Both ends are inclusive, so a time equal to beginning_at or end_at counts as available;
        /// with neither string set, every time qualifies.
        /// </summary>
        public bool IsAvailable(System.DateTime time)
        {
            return beginning_at <= time && time <= end_at;
        }

        /// <summary>
        /// Pairs an item code with its amount, one per reward place.
        /// </summary>
        public class RewardData
        {
            public int code;
            public int amount;

            public RewardData(int code, int amount)
            {
                this.code = code;
                this.amount = amount;
            }
        }
    } // end of class
} // end of namespace
