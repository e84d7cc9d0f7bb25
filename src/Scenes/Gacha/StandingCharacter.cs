using System.Collections;
using UnityEngine;
using Jalriren.VO;

namespace Scenes.Gacha
{
	/// <summary>
	/// The speaking character of a gacha story scene: its face scene, turned as the scene asks, and
	/// faded in.
	/// </summary>
	public class StandingCharacter : MonoBehaviour
	{
		[SerializeField]
		Transform _faceSceneParent;
		[SerializeField]
		CanvasGroup _canvasGroup;
		[SerializeField]
		float _fadeInTime = 0.2f;

		Coroutine _fadeCoroutine;

		/// <summary>
		/// Called again for every new story, so the previous face scene is removed first. A null
		/// face scene leaves the character empty.
		/// </summary>
		public void Initialize (string characterName, GameObject faceScenePrefab, int inverseKind)
		{
			gameObject.name = characterName;
			_faceSceneParent.DestroyAllChild ();
			if (faceScenePrefab != null) {
				Instantiate (faceScenePrefab, _faceSceneParent, false);
			}

			var scale = _faceSceneParent.localScale;
			scale.x = Mathf.Abs (scale.x) * (inverseKind == SceneVO.INVERSE_KIND_ON ? -1f : 1f);
			_faceSceneParent.localScale = scale;
		}

		public void FadeIn ()
		{
			if (_fadeCoroutine != null) {
				StopCoroutine (_fadeCoroutine);
			}
			_canvasGroup.alpha = 0f;
			_fadeCoroutine = StartCoroutine (FadeInCoroutine ());
		}

		IEnumerator FadeInCoroutine ()
		{
			float time = 0f;
			while (time < _fadeInTime) {
				time += Time.deltaTime;
				_canvasGroup.alpha = Mathf.Clamp01 (time / _fadeInTime);
				yield return null;
			}
			_canvasGroup.alpha = 1f;
			_fadeCoroutine = null;
		}
	}
}
