using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Event
{
    /// <summary>
    /// Shows how many ranking medals the player has used.
    /// </summary>
    public class SpiritRankingProgressInfo : MonoBehaviour
    {
        [SerializeField] private Text _usedMedalNumText;

        public void Initialize(int usedMedalNum)
        {
            _usedMedalNumText.text = string.Format("{0:#,0}", usedMedalNum) + "枚";
        }
    }
}
