/*
 * Component that lets a tile's GameObject carry the GardenObjectVO given to Initialize, readable
 * through gardenObjectVO.
 */
using UnityEngine;

using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;

using UnityEngine.UI;


namespace Scenes.Garden
{
    public class Tile :MonoBehaviour
    {
        GardenObjectVO _gardenObjectVO;
        public GardenObjectVO gardenObjectVO {get{ return _gardenObjectVO;}}
        public void Initialize(GardenObjectVO vo) {
            _gardenObjectVO = vo;
        }
    }
}
