/*
 * Fades the CanvasGroup on this GameObject in and out with Go tweens of 0.3 seconds. BlackOut
 * shows the object at alpha 0 and raises it to 1. BlackIn lowers alpha to 0, runs the caller's
 * callback, then hides the object. IsBlackOut changes as soon as either call starts, not when its
 * fade ends.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class BlackOutInLayer : MonoBehaviour {

		const float DURATION = 0.3f;

		CanvasGroup _canvasGroup;

		GoTweenConfig _outConfig;
		GoTweenConfig _inConfig;

		bool _blackOut = false;

		/// <summary>
		/// Looked up on first use and cached for later calls.
		/// </summary>
		CanvasGroup canvasGroup {
			get {
				if (_canvasGroup == null) {
					_canvasGroup = GetComponent<CanvasGroup> ();
				}
				return _canvasGroup;
			}
		}

		GoTweenConfig outConfig {
			get {
				if (_outConfig == null) {
					_outConfig = new GoTweenConfig ();
					// The reset to alpha 0 makes every fade-out start from clear, even if a
					// fade-in was cut short.
					_outConfig.onBegin(tween => {
						canvasGroup.alpha = 0;
						canvasGroup.gameObject.SetActive(true);
					});
					_outConfig.floatProp ("alpha", 1);
				}
				return _outConfig;
			}
		}

		GoTweenConfig inConfig {
			get {
				if (_inConfig == null) {
					_inConfig = new GoTweenConfig ();
					_inConfig.floatProp ("alpha", 0);
					_inConfig.onBegin (tween => {
						canvasGroup.gameObject.SetActive (true);
					});
				}
				return _inConfig;
			}
		}

		public bool IsBlackOut {
			get {
				return _blackOut;
			}
		}

		public void BlackOut(System.Action onComplete = null) {
			_blackOut = true;
			outConfig.onComplete(tween => {
				if (onComplete != null) {
					onComplete();
				}
			});
			Go.to (canvasGroup, DURATION, outConfig);
		}

		/// <summary>
		/// Jumps to opaque with no tween, and does not activate the object or change IsBlackOut.
		/// </summary>
		public void BlackOutNowait() {
			canvasGroup.alpha = 1;
		}

		public void BlackIn(System.Action onComplete = null) {
			_blackOut = false;
			inConfig.onComplete(tween => {
				if (onComplete != null) {
					onComplete();
				}
				canvasGroup.gameObject.SetActive(false);
			});
			Go.to (canvasGroup, DURATION, inConfig);
		}
	}
}
