/*
 * Represents one row in the equipped key ring list. It spawns a key ring icon with the alpha
 * materials under itself and, when clicked, reports its list index through the callback given to
 * Initialize.
 */
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class KeyRingsDetailEquipListItem : MonoBehaviour
	{

		[SerializeField]
		GameObject _keyRingIconPrefab;

		[SerializeField]
		Material _alphaMaterial;

		[SerializeField]
		Material _alphaTextMaterial;

		public System.Action<int> _setCursor;

		private int _listNumber;

		/// <summary>
		/// num is the row's index in the owner's sorted list and is passed back unchanged on click.
		/// </summary>
		public void Initialize (System.Action<int> setCursor, int num, KeyRingVO keyRing)
		{
			_setCursor = setCursor;
			_listNumber = num;

			var go = Object.Instantiate<GameObject> (_keyRingIconPrefab);
			go.SetActive (true);
			var icon = go.GetComponent<KeyRingIcon>();
			icon.Initialize(keyRing, false);
			icon.SetMaterial(_alphaMaterial, _alphaTextMaterial);
			icon.transform.SetParent(this.transform, false);
			// Places the icon at a fixed (64, -64) anchored offset inside this row.
			icon.GetRectTransform().anchoredPosition = new Vector2(64f, -64f);
		}

		public void OnClickSetDescriptiion ()
		{
			_setCursor(_listNumber);
		}

	}
}
