/*
 * Shows one mission line on a result screen. Initialize draws the line greyed out with an
 * invisible outline and can hide both status icons. Later, either the AchieveEffect coroutine or
 * SetAchivedIconActive switches the line to its achieved look. The isDispIcon value stored by
 * Initialize decides whether those later calls touch the icons at all.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ExpeditionMenu.Result
{
    public class MissionListItem : MonoBehaviour
    {
        [SerializeField]
        private Text _missionText = null;
        [SerializeField]
        private GameObject _achieveEffectPrefab = null;
        [SerializeField]
        private GameObject _achievedIcon = null;
        [SerializeField]
        private GameObject _nonAchievedIcon = null;

        public bool isFirstAchieved { get; private set; }
        public bool isDispIcon { get; private set; }

        /// <summary>
        /// Icons are only hidden here when they are not to be shown; when they are shown, both keep
        /// their prefab state until an achieve call sets them.
        /// </summary>
        public void Initialize(string missionName, bool a_isFirstAchieved, bool a_isDispIcon)
        {
            if (a_isDispIcon == false)
            {
                _achievedIcon.SetActive(false);
                _nonAchievedIcon.SetActive(false);
            }
            // Half-transparent grey text with a clear outline is the not-yet-achieved look, which
            // both achieve methods overwrite.
            _missionText.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            SetOutlineColor(Color.clear);
            _missionText.text = missionName;
            isDispIcon = a_isDispIcon;
            isFirstAchieved = a_isFirstAchieved;
        }

        /// <summary>
        /// The coroutine always lasts 0.375 seconds, so a caller that yields on it waits that long
        /// before moving on, while the 0.3-second jump tween runs alongside.
        /// </summary>
        public IEnumerator AchieveEffect()
        {
            PlayJumpTween();

            _missionText.color = new Color(0f, 0f, 0f, 1f);
            SetOutlineColor(new Color(1f, 1f, 1f, 0.5f));
            if (isDispIcon)
            {
                var icon = Instantiate(_achieveEffectPrefab);
                // Passing false keeps the prefab's local layout under this item; the effect is
                // then placed 220 units left of the item's anchor.
                icon.transform.SetParent(transform, false);
                (icon.transform as RectTransform).anchoredPosition = new Vector2(-220f, 0f);

                _achievedIcon.SetActive(true);
                _nonAchievedIcon.SetActive(false);
            }
            yield return new WaitForSeconds(0.375f);
        }

        /// <summary>
        /// Sets the end state with no tween or effect; here the text turns opaque white, not the
        /// opaque black that AchieveEffect uses.
        /// </summary>
        public void SetAchivedIconActive()
        {
            if (isDispIcon) _achievedIcon.SetActive(true);
            _missionText.color = new Color(1f, 1f, 1f, 1f);
        }

        public void PlayJumpTween()
        {
            // Two tweens run in sequence: up to (70, 15) over 0.1 s, then down to (70, 0) over 0.2
            // s, so the text hops and lands at an absolute x of 70.
            var chain = new GoTweenChain();
            var config = new GoTweenConfig { easeType = GoEaseType.CubicOut };
            config.anchoredPosition(new Vector2(70f, 15f));
            chain.append(Go.to(_missionText.transform as RectTransform, 0.1f, config));

            config = new GoTweenConfig { easeType = GoEaseType.CubicIn };
            config.anchoredPosition(new Vector2(70f, 0f));
            chain.append(Go.to(_missionText.transform as RectTransform, 0.2f, config));

            chain.play();
            // The chain frees itself once both steps finish.
            chain.setOnCompleteHandler(t => chain.destroy());
        }

        private void SetOutlineColor(Color color)
        {
            // Every Outline on the text gets the same color, so stacked outlines change together.
            var outlines = _missionText.GetComponents<Outline>();
            foreach (var outline in outlines)
            {
                outline.effectColor = color;
            }
        }
    }
}
