/*
 * Makes one reward tile by switching on the single icon component that matches the item master's
 * kind. RewardsWindow instantiates one of these for each merged reward.
 */
using Scenes.Shared;
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;

namespace Jalriren.SceneController
{
	public class RewardImage : MonoBehaviour
	{
        [SerializeField] private ItemIcon _itemIcon;
        [SerializeField] private KatagamiIcon _katagamiIcon;
        [SerializeField] private KeyRingIcon _keyRingIcon;
        [SerializeField] private GardenObjectIcon _gardenObjectIcon;
        [SerializeField] private AvatarIcon _avatarIcon;

        /// <summary>
        /// Selects the icon by item kind, KEYRING, KATAGAMI, AVATAR or GARDEN_OBJECT, with any other
        /// kind as a plain item. KEYRING needs kind_code present in keyRingMasterDic or the lookup throws.
        /// </summary>
        public void Initialize(ItemMasterVO master)
        {
            if (master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING)
            {
                _keyRingIcon.gameObject.SetActive(true);
                // The key ring icon is built from the key ring master found through kind_code, not
                // from the item master itself.
                _keyRingIcon.Initialize(App.core.keyRingMasterDic[master.kind_code]);
            }
            else if (master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
            {
                _katagamiIcon.gameObject.SetActive(true);
                _katagamiIcon.Initialize(master);
            }
            else if (master.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(master);
            }
            else if (master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
            {
                _gardenObjectIcon.gameObject.SetActive(true);
                _gardenObjectIcon.SetGardenObjectIcon(master);
            }
            else
            {
                // Icons are only switched on here, so whatever else shows depends on the prefab's
                // starting state.
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetItemIcon(master);
            }
        }
    }
}
