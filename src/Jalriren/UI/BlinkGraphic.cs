using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI
{
	/// <summary>
	/// Blinks the graphic on this object while enabled: over each cycle of _limitSec seconds its
	/// alpha rises from _minAlpha to _maxAlpha and falls back. sec is the time into the cycle.
	/// </summary>
	public class BlinkGraphic : MonoBehaviour
	{
		[SerializeField]
		float _limitSec = 1f;
		[SerializeField]
		float _minAlpha = 0f;
		[SerializeField]
		float _maxAlpha = 1f;

		public float sec;

		Graphic _graphic;

		void Awake()
		{
			_graphic = GetComponent<Graphic>();
		}

		/// <summary>
		/// Jumps to the end of the cycle, where the graphic is faintest, so the next blink
		/// starts over from there.
		/// </summary>
		public void SetLimitSec()
		{
			sec = _limitSec;
			Apply();
		}

		void Update()
		{
			sec += Time.deltaTime;
			if (sec > _limitSec) {
				sec -= _limitSec * Mathf.Floor(sec / _limitSec);
			}
			Apply();
		}

		void Apply()
		{
			if (_graphic == null) return;
			var color = _graphic.color;
			color.a = Mathf.Lerp(_minAlpha, _maxAlpha, Mathf.Sin(Mathf.PI * sec / _limitSec));
			_graphic.color = color;
		}
	}
}
