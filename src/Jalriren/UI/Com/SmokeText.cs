/*
 * Shows a text at full opacity for SHOW_SEC, fades it out over FADE_SEC and hides it, keeping at
 * most one message running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI.Com
{
	/// <summary>
	/// 煙のように浮かんで消えるメッセージ（バトルメッセージ用）
	/// </summary>
	public class SmokeText : MonoBehaviour
	{
		const float SHOW_SEC = 2.0f;	// 表示しておく時間
		const float FADE_SEC = 0.5f;	// 消えるまでの時間

		[SerializeField] private Text smokeText;

		private Coroutine _showCoroutine;

		/// <summary>
		/// メッセージを表示する。表示中なら新しいメッセージに差し替えて表示し直す。
		/// </summary>
		public void Show(string a_message)
		{
			// Stopping the running coroutine keeps two fades from writing alpha at once; the new
			// run sets alpha back to 1.
			if (_showCoroutine != null)
			{
				StopCoroutine(_showCoroutine);
			}
			smokeText.text = a_message;
			_showCoroutine = StartCoroutine(ShowAndFade());
		}

		IEnumerator ShowAndFade()
		{
			SetAlpha(1f);
			smokeText.gameObject.SetActive(true);
			yield return new WaitForSeconds(SHOW_SEC);

			float time = 0f;
			while (time < FADE_SEC)
			{
				time += Time.deltaTime;
				// At time 0.25 the alpha is 0.5. The last frame can pass FADE_SEC, and SetAlpha
				// clamps that to 0.
				SetAlpha(1f - time / FADE_SEC);
				yield return null;
			}

			smokeText.gameObject.SetActive(false);
			_showCoroutine = null;
		}

		void SetAlpha(float a_alpha)
		{
			Color color = smokeText.color;
			color.a = Mathf.Clamp01(a_alpha);
			smokeText.color = color;
		}
	}
}
