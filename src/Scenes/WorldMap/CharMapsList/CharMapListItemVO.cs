/*
 * Region data plus a callback that a list cell passes itself to once.
 */
using System;
using UnityEngine;
using Jalriren.VO;
using Jalriren.UI;

namespace Scenes.WorldMap.CharMapsList
{
    public class CharMapListItemVO
    {
        public RegionVO regionVO;
        public Action<CharMapListItem> addAction;
    }
}
