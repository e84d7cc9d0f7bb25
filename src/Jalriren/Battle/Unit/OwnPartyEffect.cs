/*
 * Shows or hides the serialized marker object under an own-party unit by toggling its active
 * state.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// 自分のパーティのユニットの足元に出す目印。倒れている間は隠す。
	/// </summary>
	public class OwnPartyEffect : MonoBehaviour
	{
		[SerializeField] private GameObject effectGO;

		public void Show()
		{
			effectGO.SetActive(true);
		}

		public void Hide()
		{
			effectGO.SetActive(false);
		}
	}
}
