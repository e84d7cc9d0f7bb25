/*
 * A modal window that shows one reward. One Initialize overload takes a quest reward and looks its
 * item up by reward_item_code. The other takes a present that carries its item master. Both pick
 * the icon by kind, as RewardImage does, and fill in the name and count. Closing by the button or
 * a modal tap runs the stored callback and then the close animation, and Dispose destroys the
 * window object.
 */
using System;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.Core;

namespace Jalriren.SceneController
{
	public class RewardWindow : WindowBase
    {
        [SerializeField] private Text _rewardTitleText;
        [SerializeField] private ItemIcon _itemIcon;
        [SerializeField] private KatagamiIcon _katagamiIcon;
        [SerializeField] private KeyRingIcon _keyRingIcon;
        [SerializeField] private AvatarIcon _avatarIcon;
        [SerializeField] private GardenObjectIcon _gardenObjectIcon;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _getNumText;

        /// <summary>
        /// Null when no callback was passed; closing then only animates.
        /// </summary>
        private Action _callback;

        /// <summary>
        /// A tap on the modal background behaves the same as the close button.
        /// </summary>
        public override Action onClickModal { get { return () => {                     OnClickCloseButton();                 }; } }

        public void Initialize(QuestMasterVO vo, Action callback=null)
        {
            //ここからクエスト毎に報酬を変更
            _callback = callback;
            _rewardTitleText.text = "実績報酬";

            // The quest's reward item code must be present in the item masters.
            ItemMasterVO itemVO = App.core.itemMasters[vo.reward_item_code];
            if (itemVO.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING)
            {
                _keyRingIcon.gameObject.SetActive(true);
                _keyRingIcon.Initialize(App.core.keyRingMasterDic[itemVO.kind_code]);
            }
            else if (itemVO.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
            {
                _katagamiIcon.gameObject.SetActive(true);
                _katagamiIcon.Initialize(itemVO);
            }
            else if (itemVO.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(itemVO);
            }
            else if (itemVO.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
            {
                _gardenObjectIcon.gameObject.SetActive(true);
                _gardenObjectIcon.SetGardenObjectIcon(itemVO);
            }
            else 
            {
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetItemIcon(itemVO);
            }

            _nameText.text = itemVO.name;
            // The count comes from the quest's reward amount. The present overload uses attach_num
            // instead.
            _getNumText.text = vo.reward_item_amount.ToString();
        }

        public void Initialize(PresentVO vo, Action callback = null)
        {
            _callback = callback;
            _rewardTitleText.text = "贈り物";


            // The present path reads the item master carried on the present, with no lookup by
            // code.
            if (vo.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING)
            {
                _keyRingIcon.gameObject.SetActive(true);
                _keyRingIcon.Initialize(App.core.keyRingMasterDic[vo.itemVO.master.kind_code]);
            }
            else if (vo.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.KATAGAMI)
            {
                _katagamiIcon.gameObject.SetActive(true);
                _katagamiIcon.Initialize(vo.itemVO.master);
            }
            else if (vo.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR)
            {
                _avatarIcon.gameObject.SetActive(true);
                _avatarIcon.Initialize(vo.itemVO.master);
            }
            else if (vo.itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
            {
                _gardenObjectIcon.gameObject.SetActive(true);
                _gardenObjectIcon.SetGardenObjectIcon(vo.itemVO.master);
            }
            else
            {
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetItemIcon(vo.itemVO.master);
            }

            _nameText.text = vo.itemVO.master.name;
            _getNumText.text = vo.attach_num.ToString();
        }

        public void OnClickCloseButton()
        {
            if (_callback != null)
            {
                _callback();
            }

            // The callback runs before the close animation starts, not after it ends.
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            // The window object is destroyed on dispose, so each showing needs a new instance.
            Destroy(base.gameObject);
        }
    }
}
