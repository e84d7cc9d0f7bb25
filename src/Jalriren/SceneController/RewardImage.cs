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
        /// Selects the icon by item kind, 1, 120, 130 or 7, with any other kind as a plain item.
        /// Kind 1 needs kind_code present in keyRingMasterDic or the lookup throws.
        /// </summary>
        public void Initialize(ItemMasterVO master)
        {
            if (master.kind == 1)
            {
                _keyRingIcon.gameObject.SetActive(true);
                _keyRingIcon.Initialize(App.core.keyRingMasterDic[master.kind_code]);
            }
            else if (master.kind == 120)
            {
                _katagamiIcon.gameObject.SetActive(true);
                _katagamiIcon.Initialize(master);
            }
            else if (master.kind == 130)
            {
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(master);
            }
            else if (master.kind == 7)
            {
                _gardenObjectIcon.gameObject.SetActive(true);
                _gardenObjectIcon.SetGardenObjectIcon(master);
            }
            else
            {
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetItemIcon(master);
            }
        }
    }
}
