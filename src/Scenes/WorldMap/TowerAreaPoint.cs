using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Marker for one tower area: a battle, or a wall shown by its remaining HP, with a mark on the
    /// floor's last area and on cleared areas; areas not yet reached are grayed and take no taps.
    /// </summary>
    public class TowerAreaPoint : MonoBehaviour
    {
        [SerializeField]
        private GameObject _battleIconGO;

        [SerializeField]
        private GameObject _wallIconGO;

        [SerializeField]
        private GameObject _lastIconGO;

        [SerializeField]
        private GameObject _clearIconGO;

        private AreaMasterVO _areaMasterVO;

        private System.Action<AreaMasterVO> _onClick;

        public void SetData(AreaMasterVO vo, System.Action<AreaMasterVO> onClick, bool isLast)
        {
            _areaMasterVO = vo;
            _onClick = onClick;

            AreaVO areaVO = App.core.playerVO.areas.FirstOrDefault(a => a.area_code == vo.code);
            bool isWall = vo.kind == (int)AreaMasterVO.KIND.WALL;

            _battleIconGO.SetActive(!isWall);
            _wallIconGO.SetActive(isWall);
            if (isWall)
            {
                _wallIconGO.GetComponent<WallIcon>().Initialize(areaVO, vo.wall_master);
            }
            _lastIconGO.SetActive(isLast);
            _clearIconGO.SetActive(areaVO != null);

            bool isAble = vo.ableToEnter;
            foreach (Image image in transform.GetComponentsInChildren<Image>())
            {
                image.material = isAble ? null : SceneLoader.Instance.materials.grayScele;
            }
        }

        public void OnClick()
        {
            // Areas not yet reached ignore clicks.
            if (_areaMasterVO.ableToEnter)
            {
                _onClick(_areaMasterVO);
            }
        }
    }
}
