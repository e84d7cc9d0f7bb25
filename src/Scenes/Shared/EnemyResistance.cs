/*
 * Fills an enemy's elemental resistance panel from one master row. When the five resistance values
 * sum to nonzero, it shows the group and writes a percentage into each element's Value text.
 * Otherwise it shows only the no-resistance object.
 */
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class EnemyResistance : MonoBehaviour
    {
        [SerializeField] GameObject _resistanceGroup;
        [SerializeField] GameObject _fire;
        [SerializeField] GameObject _water;
        [SerializeField] GameObject _wind;
        [SerializeField] GameObject _light;
        [SerializeField] GameObject _dark;
        [SerializeField] GameObject _noResitsance;

        public void Initialize(EnemyUnitMasterVO vo)
        {
            // The sum only chooses which view appears, e.g. 0+0+300+0+0 = 300 selects the group.
            int sum = vo.resistance_attr10 + vo.resistance_attr11 + vo.resistance_attr12 + vo.resistance_attr20 + vo.resistance_attr21;

            if (sum != 0)
            {
                _resistanceGroup.SetActive(true);
                _noResitsance.SetActive(false);
                SetResistanceValue(_fire, vo.resistance_attr10);
                SetResistanceValue(_water, vo.resistance_attr11);
                SetResistanceValue(_wind, vo.resistance_attr12);
                SetResistanceValue(_light, vo.resistance_attr20);
                SetResistanceValue(_dark, vo.resistance_attr21);
            }
            else
            {
                _resistanceGroup.SetActive(false);
                _noResitsance.SetActive(true);
            }
        }

        private void SetResistanceValue(GameObject go, int value)
        {
            if (value > 0)
            {
                // Integer division drops the remainder, so 255 becomes 25 and shows as "25%".
                value = value / 10;//デバッグ値が神の領域なので
				go.SetActive (true);
				go.FindDeep("Value").GetComponent<Text>().text = value.ToString() + "%";
            }
            else
            {
                // Zero or negative values still show the element, always reading 0%.
                go.SetActive(true);
				go.FindDeep("Value").GetComponent<Text>().text = 0 + "%";
            }
        }

    }
}
