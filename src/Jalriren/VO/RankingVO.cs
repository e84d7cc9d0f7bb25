/*
 * Holds one ranking entry and formats its rank, ranker rank, power and kind-dependent score as
 * display text, looking up area and region masters through App.core for tower scores.
 */
using Jalriren.Core;
using System;
using UnityEngine;

namespace Jalriren.VO
{
    public class RankingVO
    {
        public enum KIND
        {
            TOWER = 1,
            SPEED_RUN = 2,
        }

        public int kind;
        public int rank;
        public int ranker_id;
        public string ranker_name;
        public int ranker_appearance_code;
        public int ranker_rank;
        public int ranker_power;
        public string value;
        public DateTime ranked_at;

        public string rank_text { get { return "" + rank + "位"; } }
        public string ranker_rank_text { get { return "RANK" + ranker_rank; } }
        public string ranker_power_text { get { return "総戦闘力" + ranker_power; } }

        /// <summary>
        /// For kind 1 (TOWER) value holds an area code and for kind 2 (SPEED_RUN) a millisecond
        /// count; int.Parse throws if value is not numeric, and a missing area or region code
        /// throws on the dictionary lookup. Any other kind returns value unchanged.
        /// </summary>
        public string score
        {
            get
            {
                switch (kind)
                {
                    case 1: // TOWER
                        AreaMasterVO areaMaster = App.core.areaMasterDic[int.Parse(value)];
                        RegionMasterVO regionMaster = App.core.regionMasterDic[areaMaster.region_code];
                        return "到達階層 第" + regionMaster.towerFloor + "坂 " + areaMaster.areaNum;
                    case 2: // SPEED_RUN
                        int miliSec = int.Parse(value);
                        return Util.Utils.ConvertMiliSecToTimeStringWithFewSec(miliSec);
                }
                return value;
            }
        }
    }
}
