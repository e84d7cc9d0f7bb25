using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI
{
	/// <summary>
	/// Shows a number as a row of digit images, one child per decimal digit, _spacing apart.
	/// </summary>
	public class ImageNum : MonoBehaviour
	{
		private const float POP_TIME = 0.2f;

		/// <summary>
		/// Digit art indexed by the digit, 0 to 9.
		/// </summary>
		[SerializeField]
		private Sprite[] _numSprites;
		[SerializeField]
		private float _spacing = 40f;

		private readonly List<GameObject> _digitGOs = new List<GameObject>();

		/// <summary>
		/// Replaces the shown number. The row ends at this object, or is centred on it when
		/// isCenter is set; isPop makes each digit shrink from double size into place.
		/// Example: 123 right-aligned puts the digit centres at -100, -60 and -20.
		/// </summary>
		public void CreateNum(int num, bool isPop = false, bool isCenter = false)
		{
			ClearNum();

			var strNum = num.ToString();
			var firstX = isCenter ? -_spacing * (strNum.Length - 1) / 2f : -_spacing * (strNum.Length - 0.5f);
			for (int i = 0; i < strNum.Length; i++) {
				var go = new GameObject("Num" + i, typeof(RectTransform));
				go.transform.SetParent(transform, false);
				go.GetRectTransform().anchoredPosition = new Vector2(firstX + _spacing * i, 0f);

				var image = go.AddComponent<Image>();
				image.raycastTarget = false;
				// A set with fewer than ten sprites leaves the missing digits blank.
				var digit = strNum[i] - '0';
				if (digit >= 0 && digit < _numSprites.Length) {
					image.sprite = _numSprites[digit];
				}
				image.SetNativeSize();

				if (isPop) {
					go.transform.localScale = new Vector3(2f, 2f, 1f);
					go.transform.scaleTo(POP_TIME, 1f);
				}
				_digitGOs.Add(go);
			}
		}

		private void ClearNum()
		{
			foreach (var go in _digitGOs) {
				Destroy(go);
			}
			_digitGOs.Clear();
		}
	}
}
