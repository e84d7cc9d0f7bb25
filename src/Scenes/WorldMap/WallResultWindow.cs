/*
 * Shows the wall's name, remaining HP, gauge and icon after an attack, with the total damage
 * dealt. Closing plays the window's close animation. After base cleanup, Dispose destroys the
 * window's own object.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    public class WallResultWindow : WindowBase
    {
        [SerializeField] private GameObject _wallIconGO = null;

        [SerializeField] private GameObject _hpGO = null;

        [SerializeField] private Text _title = null;
        [SerializeField] private Text _totalDamageText = null;

        private AreaVO _areaVO = null;
        private WallMasterVO _wallMasterVO = null;


        //--------------------------------------------------
        // Public function

        public void Initialize(AreaMasterVO areaMasterVO, AreaVO areaVO, int total_damage)
        {
            _areaVO = areaVO;
            _wallMasterVO = areaMasterVO.wall_master;

            _title.text = _wallMasterVO.name;

            _totalDamageText.text = total_damage.ToString();

            SetWallInfo();
        }

        private void SetWallInfo()
        {
            // A missing areaVO is shown as the wall at full HP. For example, 250 of 1000 gives the
            // text "250/1000" and a gauge scaled to 0.25.
            int hp = _areaVO == null ? _wallMasterVO.hp : _areaVO.wall_hp;
            _hpGO.FindDeep("Value").GetComponent<Text>().text = "" + hp + "/" + _wallMasterVO.hp;
            // The Kind label is cleared, not filled.
            _hpGO.FindDeep("Kind").GetComponent<Text>().text = "";

            var rate = (float)hp / (float)_wallMasterVO.hp;
            _hpGO.FindDeep("Gauge").transform.localScale = new Vector3(rate, 1);

            // The icon receives the same areaVO, so a missing area shows the Full state, matching
            // the full gauge.
            _wallIconGO.GetComponent<WallIcon>().Initialize(_areaVO, _wallMasterVO);
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }


        //--------------------------------------------------
        // WindowBase function

        protected override void Dispose()
        {
            base.Dispose();

            // Base cleanup runs first; then the window object is destroyed, so each result window
            // is used once.
            Destroy(gameObject);
        }
    }
}
