/*
 * Serializable master record for one cell of the bingo identified by bingo_code; LAST_KIND names
 * the values 1 to 3.
 */
using UnityEngine;
using System;

using Jalriren.Util;

namespace Jalriren.VO
{
    [Serializable]
    public class BingoCellMasterVO
    {
        public int code;
        public int bingo_code;
        public string title;
        public int last_kind;
        public string last_value;
        public int count;

        public enum LAST_KIND
        {
            AREA = 1,
            RAID = 2,
            ENEMY = 3
        }
    } // end of class
} // end of namespace
