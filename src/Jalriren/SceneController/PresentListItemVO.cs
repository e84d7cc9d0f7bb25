/*
 * Row data for a present cell: the present, the voice character's code, and the callback run after
 * a receive.
 */
using System;
using System.Collections.Generic;

using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class PresentListItemVO
    {
        public PresentVO presentVO;
        public int pickedNpcCode;
        public Action<List<PresentVO>, bool> callBack;
    }
}
