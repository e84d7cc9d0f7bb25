/*
 * Holds the player's progress on one bingo cell, linked to its master record by bingo_cell_code,
 * with completion and viewing kept as timestamps.
 */
using UnityEngine;
using UniLinq;
using System;

using Jalriren.Util;

namespace Jalriren.VO
{
    public class BingoCellVO
    {
        public int bingo_cell_code;
        public int row;
        public int column;
        public DateTime completed_at;
        public DateTime seen_at;
        public int count;

        private BingoCellMasterVO _master;
        /// <summary>
        /// Searches every cell of every bingo in MasterVO.Instance.BingoMasterDic for a matching
        /// code. A found master is kept, while a miss returns null and searches again on the next
        /// read.
        /// </summary>
        public BingoCellMasterVO master
        {
            get
            {
                if (_master == null)
                {
                    _master = MasterVO.Instance.BingoMasterDic.Values.SelectMany(a => a.cells).Where(cellMaster => cellMaster.code == bingo_cell_code).FirstOrDefault();
                }
                return _master;
            }
        }

        /// <summary>
        /// A completed_at still equal to default(DateTime) counts as not completed, and any other
        /// value as completed; IsSeen applies the same rule to seen_at.
        /// </summary>
        public bool IsCompleted()
        {
            return completed_at.CompareTo(default(DateTime)) != 0;
        }

        public bool IsSeen()
        {
            return seen_at.CompareTo(default(DateTime)) != 0;
        }
    } // end of class
} // end of namespace
