/*
 * Speech balloon that shows one stamp and then removes itself. Awake binds a reactive alpha to the
 * canvas group, so tweening that value fades the whole balloon. Initialize picks the background by
 * party order, mirrors it for the right side and starts a coroutine: a short wait, a cut-in, one
 * second of display, then FadeOut. FadeOut raises the balloon 200 units over 2 seconds, fades it
 * during the last second and then destroys the GameObject. Dispose stops the subscription, the
 * coroutine and the tween when the balloon is torn down early.
 */
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes.Matching
{
	public class StampBalloon : MonoBehaviour
	{
		enum STATE
		{
			CREATED = 1,
			INFLATING,
			RELEASED
		}

		[SerializeField]
		StampIcon _stampIcon;

		[SerializeField]
		CanvasGroup _canvasGroup;

		[SerializeField]
		RawImage _bgImage;

		[SerializeField]
		CutInOut _cutInOut;

		private IDisposable _alphaTweenSubscription = null;
		/// <summary>
		/// Starts at 1, so the balloon stays fully opaque until the fade begins.
		/// </summary>
		private ReactiveProperty<float> _canvasAlpha = new ReactiveProperty<float>(1f);
		private GoTweenFlow _fadeOutTween;
		private IEnumerator _animationEnumerator;

		void Awake()
		{
			this._alphaTweenSubscription = this._canvasAlpha.Subscribe(delegate (float a)
			{
				if (this._canvasGroup != null) {
					this._canvasGroup.alpha = a;
				}
			});
		}

		public void Initialize(StampMasterVO vo, int partyOrder, bool isFromRight)
		{
			// A negative party order returns before the icon is set or the animation starts, so
			// the balloon never removes itself.
			if (partyOrder < 0) {
				return;
			}

			// An order beyond the texture array falls back to texture 0.
			if (SceneLoader.Instance.uiAssets._stampBalloon.Length > partyOrder) {
				this._bgImage.texture = SceneLoader.Instance.uiAssets._stampBalloon[partyOrder];
			} else {
				this._bgImage.texture = SceneLoader.Instance.uiAssets._stampBalloon[0];
			}
			this._stampIcon.Initialize(vo);

			if (isFromRight) {
				// Only the background is mirrored, so the stamp icon is not flipped.
				this._bgImage.transform.localScale = new Vector3(-1f, 1f, 1f);
			}

			this._animationEnumerator = StartAnimation(isFromRight);
			StartCoroutine(_animationEnumerator);
		}

		IEnumerator StartAnimation(bool isFromRight)
		{
			//これをしないと移動位置がずれてしまう
			yield return new WaitForSeconds(0.01f);
			Cutin(isFromRight);
			yield return new WaitForSeconds(1.00f);
			FadeOut();
		}

		public void Cutin(bool isFromRight)
		{
			var screenPos = ((RectTransform)this.transform).anchoredPosition;
			// The cut-in target is 420 units right or left at the current height, reached over
			// 0.25 seconds.
			var tweenPos = isFromRight ? new Vector2(420f, screenPos.y) : new Vector2(-420f, screenPos.y);
			this._cutInOut.StartFadeIn(0.25f, tweenPos);
		}

		public void FadeOut()
		{
			var rect = this.transform as RectTransform;
			var pos = (this.transform as RectTransform).anchoredPosition;
			this._fadeOutTween = new GoTweenFlow();

			var tween = rect.anchoredPositionTo(2f, new Vector2(pos.x, pos.y + 200), GoEaseType.Linear);
			var alphaTween = this.AlphaTween();

			// The rise starts at 0 and lasts 2 seconds. The alpha tween starts at 1 second and
			// lasts 1 second, so the fade ends when the rise ends.
			this._fadeOutTween.insert(0F, tween);
			this._fadeOutTween.insert(1F, alphaTween);

			this._fadeOutTween.setOnCompleteHandler((t) =>
			{
				// The flow is destroyed before the GameObject, so no tween keeps pointing at a
				// destroyed object.
				t.destroy();
				Destroy(this.gameObject);
			});
			this._fadeOutTween.play();
		}

		public GoTween AlphaTween()
		{
			GoTweenConfig goTweenConfig = new GoTweenConfig();
			// Tweens the ReactiveProperty's Value to an absolute 0, not relative to its current
			// value.
			goTweenConfig.floatProp("Value", 0f, false);
			return new GoTween(this._canvasAlpha, 1f, goTweenConfig, null);
		}

		public void Dispose()
		{
			if (this._alphaTweenSubscription != null) {
				this._alphaTweenSubscription.Dispose();
				this._alphaTweenSubscription = null;
			}

			if (this._animationEnumerator != null) {
				StopCoroutine(this._animationEnumerator);
				this._animationEnumerator = null;
			}

			//トゥイーンの終了
			if (this._fadeOutTween != null) {
				this._fadeOutTween.destroy();
				this._fadeOutTween = null;
			}
		}
	}
}
