/*
 * Master row tying a drop bonus level to a ratio counted in thousandths, which ratio_for_double
 * turns into a multiplier.
 */
using UnityEngine;
using System;

using Jalriren.Util;

namespace Jalriren.VO
{
    [Serializable]
    public class DropBonusLevelMasterVO
    {
        public int level;
        public int ratio;
        
        // 例：レベル2(ratio:100)の場合 [ 1 + (100 / 1000) = 1.1倍 ]
        public double ratio_for_double
        {
            // Level 0 or ratio 0 returns 0, not the neutral 1.0. Otherwise ratio 250, for example,
            // gives 1 + 250 / 1000 = 1.25.
            get
            {
                if(level == 0 || ratio == 0)
                {
                    return 0;
                }
                return (1 + ((double)ratio/1000));
            }
        }
    } // end of class
} // end of namespace
