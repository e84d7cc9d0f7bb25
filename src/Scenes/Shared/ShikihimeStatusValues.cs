/*
 * Writes a unit's stats into a fixed set of Text fields. The UnitVO overload reads the total_
 * fields and fills every field. The StatusVO overload takes power as a separate argument, fills
 * the shared fields and hides the rows of the five it does not fill. Ratio and resistance values
 * are divided by 10 with integer division before "%" is appended, so 125 shows as "12%".
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.Shared
{
    public class ShikihimeStatusValues : MonoBehaviour
    {
        [SerializeField]
        private Text _power;
        [SerializeField]
        private Text _hp;
        [SerializeField]
        private Text _mp;
        [SerializeField]
        private Text _physicalAtk;
        [SerializeField]
        private Text _magicalAtk;
        [SerializeField]
        private Text _physicalDef;
        [SerializeField]
        private Text _magicalDef;
        [SerializeField]
        private Text _mind;
        [SerializeField]
        private Text _agility;
        [SerializeField]
        private Text _doubleRatio;
        [SerializeField]
        private Text _physicalRes;
        [SerializeField]
        private Text _magicalRes;
        [SerializeField]
        private Text _fireMagicalRes;
        [SerializeField]
        private Text _waterMagicalRes;
        [SerializeField]
        private Text _windMagicalRes;
        [SerializeField]
        private Text _lightMagicalRes;
        [SerializeField]
        private Text _darkMagicalRes;
        [SerializeField]
        private Text _precedenceRatio;
        [SerializeField]
        private Text _increaseHateRatio;
        [SerializeField]
        private Text _reducationHateRatio;
        [SerializeField]
        private Text _criticalRatio;
        [SerializeField]
        private Text _counterRatio;

        /// <summary>
        /// Fills all fields; it does not reactivate the rows that the StatusVO overload hides.
        /// </summary>
        public void SetData(UnitVO unitVO)
        {
            _power.text = unitVO.power.ToString();
            _hp.text = unitVO.max_hp.ToString();
            _mp.text = unitVO.max_mp.ToString();
            _physicalAtk.text = unitVO.physical_offence.ToString();
            _magicalAtk.text = unitVO.magical_offence.ToString();
            _physicalDef.text = unitVO.physical_defence.ToString();
            _magicalDef.text = unitVO.magical_defence.ToString();
            _mind.text = unitVO.total_mind.ToString();
            _agility.text = unitVO.total_agility.ToString();
            // For example, a total_double_ratio of 155 shows "15%".
            _doubleRatio.text = (unitVO.total_double_ratio / 10).ToString() + "%";
            _physicalRes.text = (unitVO.total_resistance_attr1 / 10).ToString() + "%";
            // Magical resistance is the integer average of the five element resistances, divided
            // by 10 afterwards. Values 100, 200, 300, 0 and 0 give 600 / 5 = 120, which shows
            // "12%".
            int _magicalResInt = unitVO.total_resistance_attr10;
            _magicalResInt += unitVO.total_resistance_attr11;
            _magicalResInt += unitVO.total_resistance_attr12;
            _magicalResInt += unitVO.total_resistance_attr20;
            _magicalResInt += unitVO.total_resistance_attr21;
            _magicalResInt = _magicalResInt / 5;
            _magicalRes.text = (_magicalResInt / 10).ToString() + "%";
            _fireMagicalRes.text = (unitVO.total_resistance_attr10 / 10).ToString() + "%";
            _waterMagicalRes.text = (unitVO.total_resistance_attr11 / 10).ToString() + "%";
            _windMagicalRes.text = (unitVO.total_resistance_attr12 / 10).ToString() + "%";
            _lightMagicalRes.text = (unitVO.total_resistance_attr20 / 10).ToString() + "%";
            _darkMagicalRes.text = (unitVO.total_resistance_attr21 / 10).ToString() + "%";
            // Unlike the other ratios, this value is shown without the division by 10.
            _precedenceRatio.text = (unitVO.total_atb_adjust_ratio).ToString() + "%";
            _increaseHateRatio.text = (unitVO.total_hate_inc_ratio / 10).ToString() + "%";
            _reducationHateRatio.text = (unitVO.total_hate_dec_ratio / 10).ToString() + "%";
            _criticalRatio.text = (unitVO.total_critical_ratio / 10).ToString() + "%";
            _counterRatio.text = (unitVO.total_counter_ratio / 10).ToString() + "%";
        }

        /// <summary>
        /// Power comes from the argument rather than from statusVO.
        /// </summary>
        public void SetData(StatusVO statusVO, int power)
        {
            _power.text = power.ToString();
            _hp.text = statusVO.hp.ToString();
            _mp.text = statusVO.mp.ToString();
            _physicalAtk.text = statusVO.physical_offence.ToString();
            _magicalAtk.text = statusVO.magical_offence.ToString();
            _physicalDef.text = statusVO.physical_defence.ToString();
            _magicalDef.text = statusVO.magical_defence.ToString();
            _mind.text = statusVO.mind.ToString();
            _agility.text = statusVO.agility.ToString();
            _doubleRatio.text = (statusVO.double_ratio / 10).ToString() + "%";
            _physicalRes.text = (statusVO.resistance_attr1 / 10).ToString() + "%";
            // Same five-element averaging as in the UnitVO overload, with truncation at both
            // divisions.
            int _magicalResInt = statusVO.resistance_attr10;
            _magicalResInt += statusVO.resistance_attr11;
            _magicalResInt += statusVO.resistance_attr12;
            _magicalResInt += statusVO.resistance_attr20;
            _magicalResInt += statusVO.resistance_attr21;
            _magicalResInt = _magicalResInt / 5;
            _magicalRes.text = (_magicalResInt / 10).ToString() + "%";
            _fireMagicalRes.text = (statusVO.resistance_attr10 / 10).ToString() + "%";
            _waterMagicalRes.text = (statusVO.resistance_attr11 / 10).ToString() + "%";
            _windMagicalRes.text = (statusVO.resistance_attr12 / 10).ToString() + "%";
            _lightMagicalRes.text = (statusVO.resistance_attr20 / 10).ToString() + "%";
            _darkMagicalRes.text = (statusVO.resistance_attr21 / 10).ToString() + "%";
      
      // Hides each Text's parent object, removing the whole row and its label rather than just
      // blanking the value.
      _precedenceRatio.transform.parent.gameObject.SetActive(false);
      _increaseHateRatio.transform.parent.gameObject.SetActive(false);
      _reducationHateRatio.transform.parent.gameObject.SetActive(false);
      _criticalRatio.transform.parent.gameObject.SetActive(false);
      _counterRatio.transform.parent.gameObject.SetActive(false);
        }
    }
}
