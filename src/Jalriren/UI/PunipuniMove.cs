using System.Collections;
using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Squashes and stretches this object like jelly: the width and height swing in opposite
	/// directions and the swing dies away over the play time.
	/// </summary>
	public class PunipuniMove : MonoBehaviour
	{
		/// <summary>
		/// Largest change of width and height, as a fraction of the rest scale.
		/// </summary>
		[SerializeField]
		private float _power = 0.3f;
		/// <summary>
		/// Swings during one play.
		/// </summary>
		[SerializeField]
		private int _swingCount = 3;

		private Vector3 _baseScale;
		private Coroutine _coroutine;

		private void Awake()
		{
			_baseScale = transform.localScale;
		}

		public void Play(float time)
		{
			if (_coroutine != null) {
				StopCoroutine(_coroutine);
			}
			_coroutine = StartCoroutine(Punipuni(time));
		}

		private IEnumerator Punipuni(float time)
		{
			var elapsed = 0f;
			while (elapsed < time) {
				var rate = elapsed / time;
				var swing = _power * (1f - rate) * Mathf.Sin(2f * Mathf.PI * _swingCount * rate);
				transform.localScale = new Vector3(_baseScale.x * (1f + swing), _baseScale.y * (1f - swing), _baseScale.z);
				yield return null;
				elapsed += Time.deltaTime;
			}
			transform.localScale = _baseScale;
			_coroutine = null;
		}
	}
}
