/*
 * Displays one passive ability's description with an optional title, and scrolls the description
 * as a looping ticker when it is wider than its view. SetData sizes the text to its preferred
 * width; if it overflows, SetData clones it and places the clone right after the original. Update
 * then moves both copies left each frame and moves whichever passes the base position behind the
 * other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Produce {
	public class EmblemPassiveAbilityListItem : MonoBehaviour {
		[SerializeField]
		private GameObject _abilityObject = null;
		[SerializeField]
		private GameObject _descriptionTextGO = null;
		[SerializeField]
		private GameObject _titleTextGO = null;
		[SerializeField]
		private RectTransform _textScrollView = null;
		[SerializeField]
		private float _scrollSpeed;
		private GameObject _secondDescriptionText;
		/// <summary>
		/// Left limit for a copy: the original's starting x minus its width, set only when the text
		/// overflows.
		/// </summary>
		private Vector2 _basePosition = Vector2.zero;

		public void SetData(string description, string titleText, bool hasRoleBonus) {
			_abilityObject.SetActive(true);
			_descriptionTextGO.GetComponent<Text>().text = description;
			_titleTextGO.SetActive(hasRoleBonus);
			_titleTextGO.FindDeep("Text", true).GetComponent<Text>().text = titleText;
			var descriptionRect = _descriptionTextGO.GetComponent<RectTransform>();

			// Width follows the text's preferred width, so the overflow check compares the real
			// text length against the view.
			descriptionRect.sizeDelta = new Vector2(_descriptionTextGO.GetComponent<Text>().preferredWidth, descriptionRect.sizeDelta.y);
			if (descriptionRect.sizeDelta.x > _textScrollView.sizeDelta.x) {
				_basePosition = new Vector2(descriptionRect.anchoredPosition.x - descriptionRect.sizeDelta.x, descriptionRect.anchoredPosition.y);
				_secondDescriptionText = Instantiate(_descriptionTextGO);
				_secondDescriptionText.transform.SetParent(_textScrollView.transform);
				SetPosition(_secondDescriptionText.GetComponent<RectTransform>(), descriptionRect.anchoredPosition.x);
			}
		}

		private void Update() {
			if (_secondDescriptionText != null) {
				var descriptionRect = _descriptionTextGO.GetComponent<RectTransform>();
				var secondDescriptionRect = _secondDescriptionText.GetComponent<RectTransform>();

				// Both copies move left by _scrollSpeed units per second, scaled by frame time.
				descriptionRect.anchoredPosition = new Vector2(descriptionRect.anchoredPosition.x - _scrollSpeed * Time.deltaTime, descriptionRect.anchoredPosition.y);
				secondDescriptionRect.anchoredPosition = new Vector2(secondDescriptionRect.anchoredPosition.x - _scrollSpeed * Time.deltaTime, secondDescriptionRect.anchoredPosition.y);

				if (descriptionRect.anchoredPosition.x < _basePosition.x) {
					SetPosition(descriptionRect, secondDescriptionRect.anchoredPosition.x);
				} else if (secondDescriptionRect.anchoredPosition.x < _basePosition.x) {
					SetPosition(secondDescriptionRect, descriptionRect.anchoredPosition.x);
				}
			}
		}

		private void SetPosition(RectTransform rectTransform, float resetPos) {
			var leftMargin = 50.0f;

			// Example: original at x 0 with width 400 gives a base of -400 and the clone starts at
			// 450; once a copy passes -400 it jumps to the other copy's x plus 450.
			var pos = resetPos + rectTransform.sizeDelta.x + leftMargin;
			rectTransform.anchoredPosition = new Vector2(pos, _basePosition.y);
		}
	}
}
