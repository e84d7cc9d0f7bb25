/*
 * Fills one row of the enhancement item list from an item master: its icon, its name, and the held
 * count shown as "×" followed by have_num.
 */
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class EnhancementItemListItem : MonoBehaviour
	{
		[SerializeField]
		private ItemIcon _itemIcon;
		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private Text _quentityText;

		public void Initialize(ItemMasterVO itemMaster)
		{
			_itemIcon.Initialize(itemMaster);
			_nameText.text = itemMaster.name;
			_quentityText.text = "×" + itemMaster.have_num.ToString();
		}
	}
}
