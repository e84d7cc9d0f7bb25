/*
 * Shows one unit's row in a party report. Initialize writes the damage taken, damage dealt and
 * healing, plus the matching averages, as plain text, then sets the unit face icon from the VO's
 * UnitVO.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.ExpeditionMenu.Result
{
    public class ReportUnitListItem : MonoBehaviour
    {
        [SerializeField]
        private Text _takeDamageText = null;
        [SerializeField]
        private Text _giveDamageText = null;
        [SerializeField]
        private Text _healText = null;
        [SerializeField]
        private Text _averageTakeDamageText = null;
        [SerializeField]
        private Text _averageGiveDamageText = null;
        [SerializeField]
        private Text _averageHealText = null;
        [SerializeField]
        private UnitFaceIcon _unitFaceIcon = null;

        /// <summary>
        /// Data holder filled by the caller. Values are shown with ToString and no formatting, so
        /// 12345 displays as "12345".
        /// </summary>
        public class ReportUnitListItemVO
        {
            public UnitVO unitVO;

            public int takeDamage;
            public int giveDamage;
            public int heal;

            public int averageTakeDamage;
            public int averageGiveDamage;
            public int averageHeal;
        }

        public void Initialize(ReportUnitListItemVO vo, bool displayAvatarBonus = false)
        {
            _takeDamageText.text = vo.takeDamage.ToString();
            _giveDamageText.text = vo.giveDamage.ToString();
            _healText.text = vo.heal.ToString();
            _averageTakeDamageText.text = vo.averageTakeDamage.ToString();
            _averageGiveDamageText.text = vo.averageGiveDamage.ToString();
            _averageHealText.text = vo.averageHeal.ToString();

            // Only the unit and displayAvatarBonus vary; every other argument is fixed.
            _unitFaceIcon.Initialize(vo.unitVO, 0, null, null, null, displayAvatarBonus, true);
        }
    }
}
