using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.UI
{
	/// <summary>
	/// タブページのコンポーネント
	/// </summary>
	public class UiComPage : MonoBehaviour
	{
		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{

		}

		/// <summary>
		/// Does nothing yet; calls to it have no effect.
		/// </summary>
		public void updateMaxPage(int page){
		}
	}
}
