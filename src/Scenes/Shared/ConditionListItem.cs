/*
 * Condition row that sets its label and shows the achievement mark only when achieved; because
 * both are set on each call, reused rows are reset correctly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class ConditionListItem : MonoBehaviour
    {
        [SerializeField]
        private Text _conditionText;
        [SerializeField]
        private Image _achievementImage;

        public void Initialize(string conditionText, bool isAchieved)
        {
            _conditionText.text = conditionText;
            _achievementImage.gameObject.SetActive(isAchieved);
        }
    }
}
