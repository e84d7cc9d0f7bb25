/*
 * Base for scrolling chat lists, holding the list, content and viewport references plus a list
 * limit and viewport height that callers can only read.
 */
using UnityEngine;

namespace Jalriren.SceneController
{
	public class ChatListBase : MonoBehaviour
	{
		protected int _maxListNum;
		protected float _viewPortHeight;

		public GameObject listGO;
		public RectTransform contentRT;
		public RectTransform viewPortRT;

		public int maxListNum {
			get{ return _maxListNum; }
		}

		public float viewPortHeight {
			get{ return _viewPortHeight; }
		}

		public void ClearList()
		{
			foreach (Transform child in contentRT) {
				// Destroy takes effect at the end of the frame, so the children still sit under
				// contentRT until then.
				Destroy(child.gameObject);
			}
		}
	}
}
