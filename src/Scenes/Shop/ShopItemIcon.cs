/*
 * Chooses and fills one icon component for a shop item based on the item's master kind. Keyring,
 * katagami, garden object and avatar each have their own icon, and every other kind uses the
 * generic item icon. Only the chosen icon is activated; the others keep the active state they
 * already have. An item code missing from the item masters leaves everything unchanged.
 */
using UnityEngine;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;
using UnityEngine.Events;
using UnityEngine.UI;
using Scenes.Shared;

namespace Scenes.Shop{
	public class ShopItemIcon : MonoBehaviour {

		[SerializeField]
		GardenObjectIcon _gardenObjectIcon;
		[SerializeField]
		ItemIcon _itemIcon;
		[SerializeField]
		KatagamiIcon _katagamiIcon;
		[SerializeField]
		KeyRingIcon _keyRingIcon;
		[SerializeField]
		AvatarIcon _avatarIcon;
		[SerializeField]
		Text _quantityText;

		public void Initialize (ShopItemVO shopItemVO) {
			if (App.core.itemMasters.Keys.Contains(shopItemVO.item_code)) {
				ItemMasterVO itemMaster = App.core.itemMasters[shopItemVO.item_code];
				// The quantity label is optional; it shows as ×N only when quantity exceeds 1, for
				// example ×3, and is hidden for 1 or less.
				if (_quantityText != null && shopItemVO.quantity > 1) {
					_quantityText.gameObject.SetActive(true);
					_quantityText.text = "×" + shopItemVO.quantity;
				} else if (_quantityText != null) {
					_quantityText.gameObject.SetActive(false);
				}
				switch (itemMaster.kind) {
					case (int)ItemMasterVO.ITEM_KIND.KEYRING:
						_keyRingIcon.gameObject.SetActive(true);
						_keyRingIcon.Initialize(App.core.keyRingMasterDic[itemMaster.kind_code]);
						break;
					case (int)ItemMasterVO.ITEM_KIND.KATAGAMI:
						_katagamiIcon.gameObject.SetActive(true);
						_katagamiIcon.Initialize(itemMaster);
						break;
					case (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT:
						_gardenObjectIcon.gameObject.SetActive(true);
						_gardenObjectIcon.SetGardenObjectIcon(itemMaster);
						break;
					case (int)ItemMasterVO.ITEM_KIND.AVATAR:
						_avatarIcon.gameObject.SetActive(true);
						_avatarIcon.Initialize(itemMaster);
						break;
					default:
						_itemIcon.gameObject.SetActive(true);
						_itemIcon.SetItemIcon(itemMaster);
						break;
				}
			}
		}


	}
}
