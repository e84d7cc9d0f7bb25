/*
 * Records a block from sender_id to recipient_id; in REASONS, Unselected is an alias for NONE and
 * shares the value 0.
 */
using UnityEngine;

using Jalriren.Util;

namespace Jalriren.VO
{
    public class BlockVO
    {
        public int sender_id;
        public int recipient_id;

        public enum REASONS
        {
            NONE = 0,
            Unselected = NONE,
            MANNERS = 1,
            CHEAT = 2,
            OTHER = 3
        }

    } // end of class
} // end of namespace
