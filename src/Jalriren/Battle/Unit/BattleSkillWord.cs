/*
 * Shows a skill name in a Text and, unless told to stay, fades it out in a coroutine. The word
 * stays fully visible for SHOW_SEC, then its alpha drops to zero over FADE_SEC and the object is
 * hidden. Only one fade runs at a time, and _fadeCoroutine tracks it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// ユニットの上に技名を出し、しばらくしたら消す
	/// </summary>
	public class BattleSkillWord : MonoBehaviour
	{
		const float SHOW_SEC = 1.0f;	// 表示しておく時間
		const float FADE_SEC = 0.5f;	// 消えるまでの時間

		[SerializeField] private Text wordText;

		private Coroutine _fadeCoroutine;

		/// <summary>
		/// 技名を表示して消す。表示中なら新しい技名で表示し直す。
		/// </summary>
		/// <param name="a_word">技名</param>
		/// <param name="a_ability_kind">アビリティkind（スタンスは0）</param>
		/// <param name="a_effect">一緒に出したエフェクト（なければnull）</param>
		/// <param name="a_stay">trueなら消さずに残す</param>
		public void ShowAndFadeOut(string a_word, int a_ability_kind, GameObject a_effect, bool a_stay)
		{
			// Stopping the running fade first keeps an old fade from dimming or hiding the new
			// word.
			if (_fadeCoroutine != null)
			{
				StopCoroutine(_fadeCoroutine);
				_fadeCoroutine = null;
			}

			wordText.text = a_word;
			SetAlpha(1f);
			wordText.gameObject.SetActive(true);

			if (!a_stay)
			{
				_fadeCoroutine = StartCoroutine(FadeOut());
			}
		}

		IEnumerator FadeOut()
		{
			yield return new WaitForSeconds(SHOW_SEC);

			float time = 0f;
			while (time < FADE_SEC)
			{
				time += Time.deltaTime;
				// Alpha falls from 1 to 0 across the fade; for example, 0.25 s into a 0.5 s fade
				// gives 0.5. SetAlpha clamps the last frame's overshoot to 0.
				SetAlpha(1f - time / FADE_SEC);
				yield return null;
			}

			wordText.gameObject.SetActive(false);
			_fadeCoroutine = null;
		}

		void SetAlpha(float a_alpha)
		{
			Color color = wordText.color;
			color.a = Mathf.Clamp01(a_alpha);
			wordText.color = color;
		}
	}
}
