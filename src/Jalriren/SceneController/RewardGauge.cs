/*
 * Shows value against maxValue as a fill fraction and "value/max" text: 3 of 12 fills 0.25. A
 * maxValue of 0 gives an infinite or NaN fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class RewardGauge : MonoBehaviour
	{
        [SerializeField] private Text rewardText;
        [SerializeField] private Image fillArea;

        public void SetRewardGauge(int value, int maxValue)
        {
            fillArea.fillAmount = (float)value / (float)maxValue;
            rewardText.text = value + "/" + maxValue;
        }
    }
}
