/*
 * Keeps the most recently awakened modal in a static field so Hide can reach it from anywhere.
 */
using UnityEngine;

namespace Jalriren.UI.Com
{
	/// <summary>
	/// 画面全体を覆い、下の操作を受け付けない空のモーダル
	/// </summary>
	public class UiComBlankModal : MonoBehaviour
	{
		private static UiComBlankModal _instance;

		void Awake()
		{
			_instance = this;
		}

		void OnDestroy()
		{
			// Clears the field only if it still points here, so destroying an older copy leaves a
			// newer one reachable.
			if (_instance == this)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// モーダルを閉じる。表示中でなければ何もしない。
		/// </summary>
		public static void Hide()
		{
			if (_instance == null)
			{
				return;
			}
			_instance.gameObject.SetActive(false);
		}
	}
}
