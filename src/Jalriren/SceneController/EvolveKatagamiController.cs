/*
 * Plays one pattern-paper animation and sequences callbacks on its flash particles. Init enables
 * the animation at index katagamiNum minus one, so the index is 1-based. A value of zero or above
 * the list count throws. Init then starts two coroutines that run independently: one chains two
 * particle effects, the other waits for the flash to appear. The blast callback fires 0.3 s into
 * the glitter particle's playback, and the final callback fires when that particle stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Jalriren.SceneController
{
	public class EvolveKatagamiController : MonoBehaviour {
	
		[SerializeField]
		List<GameObject> _animationList;

		[SerializeField]
		GameObject _flashAnimation;

		[SerializeField]
		GameObject _gachaStopperEffect2;

		[SerializeField]
		GameObject _gachaStopperEffect3;

		System.Action _blastCallback;
		System.Action _callback;

		public void Init(int katagamiNum, System.Action blastCallback=null, System.Action callback = null)
		{
			_callback = callback;
			_blastCallback = blastCallback;
			_animationList[katagamiNum-1].SetActive(true);
			_animationList[katagamiNum-1].GetComponent<EvolveKatagamiAnimation>().SetFlashAnimation(_flashAnimation);
			StartCoroutine("GachaStopperEffect");
			StartCoroutine("WaitFlashAnimation");
		}

		IEnumerator GachaStopperEffect()
		{
			var effect2 = Instantiate(_gachaStopperEffect2, transform, false).GetComponent<ParticleSystem>();
			// Effect 3 appears only after effect 2's particles have fully stopped. Effect 3 is
			// removed after a fixed 2.2 s.
			yield return new WaitUntil (() => effect2.isStopped);
			Destroy(effect2.gameObject);
			var effect3 = Instantiate(_gachaStopperEffect3, transform, false).GetComponent<ParticleSystem>();
			yield return new WaitForSeconds (2.2f);
			Destroy (effect3.gameObject);
		}

		IEnumerator WaitFlashAnimation()
		{
			// The flash object is activated by EvolveKatagamiAnimation once its curve time passes
			// 0.3.
			yield return new WaitWhile (() => !_flashAnimation.activeSelf);

			yield return new WaitForSeconds (0.2f);

			// The child named "glitter1 (1)" under the flash object drives both callbacks.
			var particleSystem = _flashAnimation.FindDeep("glitter1 (1)").GetComponent<ParticleSystem>();

			yield return new WaitWhile (() => !particleSystem.isPlaying);
			// particleSystem.time counts seconds of playback, so the blast lands 0.3 s after the
			// particle starts.
			yield return new WaitWhile (() => (particleSystem.time < 0.3f));

			if (_blastCallback != null) {
				_blastCallback.Invoke ();
			}

			yield return new WaitWhile (() => particleSystem.isPlaying);


			if (_callback != null) {
				_callback.Invoke();
			}
		}
	}
}
