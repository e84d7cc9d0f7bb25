/*
 * Production recipe for an emblem: the emblem code it yields and the items it requires.
 * emblemMasterVO resolves emblem_code in MasterVO.Instance.EmblemMasterDic and throws
 * KeyNotFoundException if the code is absent. rank reads that master's rank once, using -1 as the
 * not-yet-loaded marker.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
using Jalriren.Core;

namespace Jalriren.VO
{
    [Serializable]
    public class EmblemProductMasterVO
    {
        public int code;
        public int emblem_code;
        public List<EmblemProductItemMasterVO> required_item_masters;

        public EmblemMasterVO emblemMasterVO
        {
            get
            {
                return MasterVO.Instance.EmblemMasterDic[emblem_code];
            }
        }

        private int _rank = -1;
        public int rank
        {
            get
            {
                if (_rank == -1)
                {
                    _rank = emblemMasterVO.rank;
                }
                return _rank;
            }
        }
    }
}
