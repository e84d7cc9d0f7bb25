/*
 * Attack-battle unit row showing a face icon, one stat chosen by kind, and HP and MP values with
 * gauges. The stat comes from the UnitVO passed in. HP and MP come from the given TowerUnitVO, or,
 * when it is null, from one converted from the matching unit in App.core.unitVOs. Gauge maxima
 * always come from that matching unit.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;

namespace Scenes.WorldMap
{
    public class AttackUnitListItem : MonoBehaviour
    {
        [SerializeField]
        private UnitFaceIcon _unitFaceIcon;

		[SerializeField]
		private GameObject _powerGO;
        [SerializeField]
        private GameObject _HpGO;
        [SerializeField]
        private GameObject _MpGO;

        //TowerUnitVOは攻撃戦の更新・同期されたparamを持つ参照用VO
        //unitVO = 編成済みのユニットリストから抽出した参照用VO
        private UnitVO _unitVO;

        public void Initialize(UnitVO unitVO, TowerUnitVO towerUnitVO, int kind)
        {
            _unitVO = unitVO;

            _unitFaceIcon.Initialize(_unitVO);

            // Label and value texts are found by child name under _powerGO; kind 1 is HP, 2
            // physical offence, 3 magical offence, and any other kind leaves both texts as they
            // are.
            var targetText = _powerGO.FindDeep("Text").GetComponent<Text>();

            var targetValue = _powerGO.FindDeep("Value").GetComponent<Text>();

            switch (kind)
            {
                case 1:

                    targetText.text = "HP";
                    targetValue.text = _unitVO.max_hp.ToString();
                    break;

                case 2:

                    targetText.text = "物理攻撃";
                    targetValue.text = _unitVO.physical_offence.ToString();
                    break;

                case 3:

                    targetText.text = "魔法攻撃";
                    targetValue.text = _unitVO.magical_offence.ToString();
                    break;
                default:
                    break;
            }

            SetStatus(towerUnitVO);

        }

        private void SetStatus(TowerUnitVO towerUnitVO)
        {
            // The player's own unit with the same id supplies the gauge maxima and the fallback
            // conversion.
            var unitVO = App.core.unitVOs.Find(a => a.id == _unitVO.id);

            if (towerUnitVO == null)
            {
                towerUnitVO = TowerUnitVO.ConvertFromUnitVO(unitVO);
            }

            var hpValue = _HpGO.FindDeep("Value").GetComponent<Text>();
            var hpGauge = _HpGO.FindDeep("Gauge").GetRectTransform();
            hpValue.text = towerUnitVO.hp.ToString();
            // Gauge x-scale is the fraction remaining, with the float cast keeping it fractional;
            // hp 300 of max 1200 gives 0.25, and values above max stretch past full since nothing
            // clamps them.
            hpGauge.localScale = new Vector3(((float)towerUnitVO.hp / unitVO.max_hp), 1);

            var mpValue = _MpGO.FindDeep("Value").GetComponent<Text>();
            var mpGauge = _MpGO.FindDeep("Gauge").GetRectTransform();
            mpValue.text = towerUnitVO.mp.ToString();
            mpGauge.localScale = new Vector3(((float)towerUnitVO.mp / unitVO.max_mp), 1);

        }
    }
}
