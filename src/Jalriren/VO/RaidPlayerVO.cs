/*
 * Holds one raid participant's player data, party units and a ghost flag.
 */
using Jalriren.Core;
using System.Collections.Generic;

namespace Jalriren.VO
{
    public class RaidPlayerVO
    {
        public PlayerVO playerVO;
        public List<UnitVO> partyUnitVOs = new List<UnitVO>();
        public bool ghost;
    }
}
