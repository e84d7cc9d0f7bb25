/*
 * Fills one row of the shop help list from a help master record: button label, icon, owned count,
 * name and description. A row with button_function 4 is locked while the player's rank is below
 * 10. A locked row shows a separate button whose handler explains the rank requirement. Any other
 * row forwards its function to the onclick callback.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Gacha;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
    public class ShopHelpListItem : MonoBehaviour
    {
        [SerializeField] private Button   _button;          // ボタン
        [SerializeField] private Text     _buttonText;      // ボタンテキスト
        [SerializeField] private ItemIcon _itemIcon;        // アイテムアイコン
        [SerializeField] private Text     _itemNameText;    // アイテム名
        [SerializeField] private Text     _description;      // アイテム説明
        [SerializeField] private Text     _haveNumText;     // HAVE数
        
        [SerializeField] private GameObject unableButtonGO; // 解放されていない時のボタン

        /// <summary>
        /// リスト内に表示するアイテムを追加
        /// </summary>
        /// <param name="helpMaster"></param>
        public void Initialize(ShopHelpMasterVO helpMaster,System.Action<ShopHelpMasterVO.FUNCITON> onclick)
        {
            // Only button_function 4 is gated by rank. Every other function gets a click listener.
            bool unable = App.core.playerVO.rank < 10 && helpMaster.button_function == 4;
            if (unable)
            {
                _button.interactable = false;
                unableButtonGO.SetActive(true);
            }
            else
            {
                _button.onClick.AddListener(() =>
                {
                    // The stored int is cast to the FUNCITON enum before it is passed on.
                    onclick((ShopHelpMasterVO.FUNCITON)helpMaster.button_function);
                });
            }
            _buttonText.text = helpMaster.button_name;
            _itemIcon.SetItemIcon(helpMaster.full_icon_path);
            _haveNumText.text = $"{helpMaster.have_num:#,0}";
            _itemNameText.text = helpMaster.item_name;
            _description.text = helpMaster.description;
        }

        // 解放されていない時のボタン
        public void OnClickUnableButton()
        {
            // The required rank is written into the message as the literal 10, matching the check
            // in Initialize.
            WindowManager.OpenWithModal(ConfirmWindow.Build("確認", $"プレイヤーランク{10}で解放されます。"
                , null
                , "閉じる"));
        }

    }
}
