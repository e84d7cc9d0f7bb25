using System;
using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Pops a speech balloon open by scaling it up from nothing, and closes it the same way back.
	/// </summary>
	public class BalloonMove : MonoBehaviour
	{
		private const float DEFAULT_TIME = 0.2f;

		private GoTween _tween;

		public void Open(float time = DEFAULT_TIME, Action onComplete = null)
		{
			gameObject.SetActive(true);
			SetLocalScaleZero();
			ScaleTo(time, Vector3.one, GoEaseType.BackOut, onComplete);
		}

		/// <summary>
		/// The balloon stays active at zero scale once closed.
		/// </summary>
		public void Close(float time = DEFAULT_TIME, Action onComplete = null)
		{
			ScaleTo(time, Vector3.zero, GoEaseType.BackIn, onComplete);
		}

		/// <summary>
		/// Hides the balloon at once, cancelling an opening or closing in progress.
		/// </summary>
		public void SetLocalScaleZero()
		{
			StopTween();
			transform.localScale = Vector3.zero;
		}

		private void ScaleTo(float time, Vector3 scale, GoEaseType easeType, Action onComplete)
		{
			StopTween();
			_tween = transform.scaleTo(time, scale, easeType);
			_tween.setOnCompleteHandler(t => {
				_tween = null;
				if (onComplete != null) {
					onComplete();
				}
			});
		}

		private void StopTween()
		{
			if (_tween != null) {
				_tween.destroy();
				_tween = null;
			}
		}

		private void OnDestroy()
		{
			StopTween();
		}
	}
}
