using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Slides a character portrait (its children) to a position while fading it in or out
	/// through the CanvasGroup on this object. Positions are anchored positions.
	/// </summary>
	public class CutInOut : MonoBehaviour
	{
		GoTween _moveTween;
		GoTween _fadeTween;
		CanvasGroup _canvasGroup;

		CanvasGroup canvasGroup {
			get {
				if (_canvasGroup == null) {
					_canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
				}
				return _canvasGroup;
			}
		}

		/// <summary>
		/// Slides to toPos and fades in over time seconds. fromTransparent starts the fade at
		/// alpha 0; otherwise it starts from the current alpha.
		/// </summary>
		public void StartFadeIn(float time, Vector2 toPos, bool fromTransparent = false)
		{
			if (fromTransparent) {
				canvasGroup.alpha = 0f;
			}
			StartTween(time, toPos, 1f, GoEaseType.QuintOut);
		}

		/// <summary>
		/// Slides to toPos and fades out over time seconds.
		/// </summary>
		public void StartFadeOut(float time, Vector2 toPos)
		{
			StartTween(time, toPos, 0f, GoEaseType.QuintIn);
		}

		/// <summary>
		/// Puts the portrait at toPos, fully transparent, at once.
		/// </summary>
		public void FadeOutNoTime(Vector2 toPos)
		{
			StopTweens();
			transform.GetRectTransform().anchoredPosition = toPos;
			canvasGroup.alpha = 0f;
		}

		/// <summary>
		/// Removes the portrait objects placed under this one.
		/// </summary>
		public void ClearChild()
		{
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}
		}

		void StartTween(float time, Vector2 toPos, float alpha, GoEaseType easeType)
		{
			StopTweens();
			_moveTween = Go.to(transform.GetRectTransform(), time, new GoTweenConfig().anchoredPosition(toPos).setEaseType(easeType));
			_fadeTween = Go.to(canvasGroup, time, new GoTweenConfig().floatProp("alpha", alpha).setEaseType(easeType));
		}

		void StopTweens()
		{
			if (_moveTween != null) {
				_moveTween.destroy();
				_moveTween = null;
			}
			if (_fadeTween != null) {
				_fadeTween.destroy();
				_fadeTween = null;
			}
		}

		void OnDestroy()
		{
			StopTweens();
		}
	}
}
