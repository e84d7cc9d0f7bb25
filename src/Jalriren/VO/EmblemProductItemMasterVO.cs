using UnityEngine;
using System;

using Jalriren.Util;

namespace Jalriren.VO
{
    [Serializable]
    public class EmblemProductItemMasterVO
    {
        public ItemVO itemVO;
    } // end of class
} // end of namespace
