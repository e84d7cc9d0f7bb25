/*
 * Displays one selectable ability with a level-up line, a description and a percentage.
 * SetLevelData shows the current and next level in full-width digits. SetData fills the
 * description and value and, when the description is wider than its view, starts the same two-copy
 * scrolling ticker that Update advances each frame.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Produce {
    public class PickableAbility : MonoBehaviour {
        [SerializeField]
        private GameObject _levelObject = null;
        [SerializeField]
        private Text _beforeLevelText = null;
        [SerializeField]
        private Text _afterLevelText = null;

        [SerializeField]
        private GameObject _abilityObject = null;
        [SerializeField]
        private GameObject _descriptionText = null;
        [SerializeField]
        private Text _pValueText = null;

        [SerializeField]
        private RectTransform _textScrollView = null;
        [SerializeField]
        private float _scrollSpeed;
        private GameObject _secondDescriptionText;
        /// <summary>
        /// Left limit for either copy, set by SetData only when the description overflows; Update
        /// does nothing until a clone exists.
        /// </summary>
        private Vector2 _basePosition = Vector2.zero;

        public void SetLevelData(int beforeLevel) {
            _levelObject.SetActive(true);
            // Each ASCII digit is shifted to its full-width form by adding the offset from '0' to
            // '０'; beforeLevel 9 gives Lv９ here and Lv１０ below.
            _beforeLevelText.text = "Lv" + Regex.Replace(beforeLevel.ToString(), "[0-9]", p => ((char)(int)(p.Value[0] - '0' + (int)'０')).ToString());
            _afterLevelText.text = "Lv" + Regex.Replace((beforeLevel + 1).ToString(), "[0-9]", p => ((char)(int)(p.Value[0] - '0' + (int)'０')).ToString());
        }

        public void SetData(string description, string pValue) {
            _abilityObject.SetActive(true);
            _descriptionText.GetComponent<Text>().text = description;
            var descriptionRect = _descriptionText.GetComponent<RectTransform>();

            descriptionRect.sizeDelta = new Vector2(_descriptionText.GetComponent<Text>().preferredWidth, descriptionRect.sizeDelta.y);
            // Overflow triggers the clone; a description that fits stays still because
            // _secondDescriptionText remains null.
            if (descriptionRect.sizeDelta.x > _textScrollView.sizeDelta.x) {
                _basePosition = new Vector2(descriptionRect.anchoredPosition.x - descriptionRect.sizeDelta.x, descriptionRect.anchoredPosition.y);
                _secondDescriptionText = Instantiate(_descriptionText);
                _secondDescriptionText.transform.SetParent(_textScrollView.transform);
                SetPosition(_secondDescriptionText.GetComponent<RectTransform>(), descriptionRect.anchoredPosition.x);
            }

            // The percent sign is appended as is, so a pValue of 25 shows as 25%.
            _pValueText.text = pValue + "%";
        }
        private void Update() {
            if (_secondDescriptionText != null) {
                var descriptionRect = _descriptionText.GetComponent<RectTransform>();
                var secondDescriptionRect = _secondDescriptionText.GetComponent<RectTransform>();

                descriptionRect.anchoredPosition = new Vector2(descriptionRect.anchoredPosition.x - _scrollSpeed * Time.deltaTime, descriptionRect.anchoredPosition.y);
                secondDescriptionRect.anchoredPosition = new Vector2(secondDescriptionRect.anchoredPosition.x - _scrollSpeed * Time.deltaTime, secondDescriptionRect.anchoredPosition.y);

                // A copy that passes the base position is moved behind the other, so the two keep
                // cycling with a 50-unit gap.
                if (descriptionRect.anchoredPosition.x < _basePosition.x) {
                    SetPosition(descriptionRect, secondDescriptionRect.anchoredPosition.x);
                } else if (secondDescriptionRect.anchoredPosition.x < _basePosition.x) {
                    SetPosition(secondDescriptionRect, descriptionRect.anchoredPosition.x);
                }
            }
        }

        private void SetPosition(RectTransform rectTransform, float resetPos) {
            var leftMargin = 50.0f;

            // The copy is placed after resetPos by its own width plus the 50-unit margin; with the
            // other copy at 120 and a width of 400 it lands at 570.
            var pos = resetPos + rectTransform.sizeDelta.x + leftMargin;
            rectTransform.anchoredPosition = new Vector2(pos, _basePosition.y);
        }
    }
}
