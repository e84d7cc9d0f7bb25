using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Turns this object about its z axis at a constant speed.
	/// </summary>
	public class RotationObject : MonoBehaviour
	{
		/// <summary>
		/// Degrees per second; a positive value turns anticlockwise.
		/// </summary>
		[SerializeField]
		float _speed = 30f;

		void Update()
		{
			transform.Rotate(0f, 0f, _speed * Time.deltaTime);
		}
	}
}
