using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Floats this object up and down in simple harmonic motion around where it is. Each
	/// component moves the object by the change of its own offset, so several stack, and
	/// removing one takes its offset back.
	/// </summary>
	public class HarmonicMove : MonoBehaviour
	{
		[SerializeField]
		float _amplitude = 5f;
		[SerializeField]
		float _frequency = 1f;

		float _time;
		float _offset;

		/// <summary>
		/// Oscillations per second.
		/// </summary>
		public void SetFrequency(float frequency)
		{
			_frequency = frequency;
		}

		void Update()
		{
			_time += Time.deltaTime;
			MoveTo(_amplitude * Mathf.Sin(2f * Mathf.PI * _frequency * _time));
		}

		void OnDestroy()
		{
			MoveTo(0f);
		}

		void MoveTo(float offset)
		{
			transform.localPosition += new Vector3(0f, offset - _offset, 0f);
			_offset = offset;
		}
	}
}
