/*
 * Table view cell for one received present, showing its item icon, the item name with the attached
 * count, the subject and the wording for when it was received. UpdateContent stores the row data
 * and fills every field. SetIconTexture hides all five icon views and then shows only the one
 * matching the item's kind. A cell reused for another row therefore never keeps the previous row's
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

using Scenes.Shared;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    public class ReceivedPresentListItem : Jalriren.UI.TableViewCell<PresentListItemVO>
    {
        [SerializeField]
        private ItemIcon _itemIcon;
        [SerializeField]
        private KeyRingIcon _keyRingIcon;
        [SerializeField]
        private KatagamiIcon _katagamiIcon;
        [SerializeField]
        private AvatarIcon _avatarIcon;
        [SerializeField]
        private GardenObjectIcon _gardenObjectIcon;
        
        [SerializeField]
        private Text _textGroupText;

        [SerializeField]
        private Text _textGroupBody;

        [SerializeField]
        private Text _receivedTimeText;

        /// <summary>
        /// Cached on first access through the canvasGroup property.
        /// </summary>
        private CanvasGroup _canvasGroup;
        private CanvasGroup canvasGroup {
            get
            {
                // GetComponent runs only while the cache is still null.
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }

        private PresentListItemVO _itemData;


        //================================================================================
        // View : 状態更新処理
        //================================================================================

        public override void UpdateContent(PresentListItemVO itemData)
        {
            _itemData = itemData;
            SetIconTexture(_itemData.presentVO.itemVO);
            // For example, an item named Potion with attach_num 3 shows "Potion×3".
            _textGroupText.text = _itemData.presentVO.itemVO.master.name + "×" + _itemData.presentVO.attach_num;
            _textGroupBody.text = _itemData.presentVO.subject;
            _receivedTimeText.text = _itemData.presentVO.received_at_words;
        }

        private void SetIconTexture(ItemVO item)
        {
            _itemIcon.gameObject.SetActive(false);
            _keyRingIcon.gameObject.SetActive(false);
            _katagamiIcon.gameObject.SetActive(false);
            _gardenObjectIcon.gameObject.SetActive(false);
            _avatarIcon.gameObject.SetActive(false);
            switch (item.master.kind)
            {
                case (int)ItemMasterVO.ITEM_KIND.KEYRING:
                    _keyRingIcon.gameObject.SetActive(true);
                    // Keyring icons are looked up in App.core.keyRingMasterDic by the item
                    // master's kind_code rather than by the item master itself.
                    _keyRingIcon.Initialize(Jalriren.Core.App.core.keyRingMasterDic[item.master.kind_code]);
                    break;
                case (int)ItemMasterVO.ITEM_KIND.KATAGAMI:
                    _katagamiIcon.gameObject.SetActive(true);
                    _katagamiIcon.Initialize(item.master);
                    break;
                case (int)ItemMasterVO.ITEM_KIND.AVATAR:
                    _avatarIcon.gameObject.SetActive(true);
                    _avatarIcon.Initialize(item.master);
                    break;
                case (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT:
                    _gardenObjectIcon.gameObject.SetActive(true);
                    _gardenObjectIcon.SetGardenObjectIcon(item.master);
                    break;
                // Any kind not listed above, ordinary items included, uses the generic item icon.
                default:
                    _itemIcon.gameObject.SetActive(true);
                    _itemIcon.SetItemIcon(item.master);
                    break;
            }
        }
    }
}
