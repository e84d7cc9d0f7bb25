/*
 * Lists a unit's equipped key rings in position order and shows the selected one's abilities, its
 * name and a cursor. Each list item calls back into SetDesctiption with its list index. That index
 * is used for both the sorted VO list and the created GameObjects, so the two lists must stay in
 * the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.VO;
using Scenes.Shared;
using Scenes.UnitMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class KeyRingDetailEquipModule : MonoBehaviour
	{

		[SerializeField]
		GameObject _keyRingDetailEquipListItemPrefab;

		[SerializeField]
		Transform _content;

		[SerializeField]
		GameObject _selectedCursorGO;

		[SerializeField]
		Text _titleText;

		[SerializeField]
		ScrollRect _statusScroll;

		[SerializeField]
		GameObject _keyRingDescriptionGO;

		private List<KeyRingVO> _keyRingVOs = new List<KeyRingVO>();

		private List<GameObject> _keyRingsListItemGOs = new List<GameObject> ();

		public void Initialize (List<KeyRingVO> equipsList)
		{
			// Sorting by position before creating items keeps each item's index aligned with both
			// _keyRingVOs and _keyRingsListItemGOs.
			_keyRingVOs = equipsList.OrderBy (x => x.position).ToList ();

			int i = 0;
			foreach (KeyRingVO k in _keyRingVOs) {
				var go = Object.Instantiate<GameObject> (_keyRingDetailEquipListItemPrefab);
				_keyRingsListItemGOs.Add (go);
				go.SetActive(true);
				KeyRingsDetailEquipListItem detailEquipListItem = go.GetComponent<KeyRingsDetailEquipListItem>();
				detailEquipListItem.Initialize(SetDesctiption, i, k);
				go.transform.SetParent(_content.transform, false);
				i++;
			}
			// The first key ring is selected by default; an empty list leaves the description
			// unset.
			if(_keyRingVOs.Count != 0){
				SetDesctiption(0);
			}
		}

		public void SetDesctiption (int num)
		{
			var keyRingAbilityModule = _keyRingDescriptionGO.GetComponent<KeyRingAbilityModule>();
			keyRingAbilityModule.SetAbility(_keyRingVOs[num]);
			_titleText.text = _keyRingVOs [num].master.name;
			// Scrolls the status view back to the top for each new selection.
			_statusScroll.verticalNormalizedPosition = 1.0f;
			SetCursor (num);
		}

		private void SetCursor (int num)
		{
			// The cursor is reparented under the selected item's icon child, found by its
			// instantiated name "KeyRingIcon(Clone)", and then placed at a fixed offset.
			_selectedCursorGO.transform.SetParent (_keyRingsListItemGOs [num].FindDeep ("KeyRingIcon(Clone)").transform, false);
			_selectedCursorGO.GetRectTransform ().anchoredPosition = new Vector3 (66.5f, -58f, 0.0f);
			// Deactivating and then reactivating fires the cursor's disable and enable callbacks
			// again, even when it was already active.
			_selectedCursorGO.SetActive (false);
			_selectedCursorGO.SetActive (true);
		}
	}
}
