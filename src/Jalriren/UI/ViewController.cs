using UnityEngine;

namespace Jalriren.UI
{
	/// <summary>
	/// Base of the table view and its cells; keeps the RectTransform of this object.
	/// </summary>
	public class ViewController : MonoBehaviour
	{
		RectTransform cachedRectTransform;
		public RectTransform CachedRectTransform {
			get {
				if (cachedRectTransform == null) {
					cachedRectTransform = GetComponent<RectTransform>();
				}
				return cachedRectTransform;
			}
		}
	}
}
