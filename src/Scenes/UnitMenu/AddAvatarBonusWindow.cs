/*
 * Confirmation window that spends one avatar bonus item to grant or extend the bonus on a chosen
 * avatar. Initialize must run first: it stores the avatar and callback, fills the item icons,
 * stock preview and message, and enables the decide button only when stock exists. Deciding asks
 * again if a bonus is already active. AddAvatarBonus then calls the server and reloads any unit
 * wearing the avatar. After the player confirms, it lowers the local item count, closes the window
 * and passes the updated avatar to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine.SceneManagement;
using UniLinq;

namespace Scenes.UnitMenu
{
    public class AddAvatarBonusWindow : WindowBase
    {
        [SerializeField]
        private ItemIcon _itemIcon;
        [SerializeField]
        private ItemIcon _possessionItemIcon;
        [SerializeField]
        private Text _possessionText;
        [SerializeField]
        private Text _descriptionText;
        [SerializeField]
        private Button _decideButton;

        Action<AvatarVO> _callback;
        AvatarVO _targetAvatarVO;
        /// <summary>
        /// Searched again on every read; First throws if no master item has the avatar bonus kind.
        /// </summary>
        ItemMasterVO _avatarBonusItemMasterVO
        {
            get
            {
                return MasterVO.Instance.ItemMasterVOs.First(vo => vo.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_BONUS_ITEM);
            }
        }

        public void Initialize(AvatarVO targetAvatarVO, Action<AvatarVO> callback)
        {
            _callback = callback;
            _targetAvatarVO = targetAvatarVO;

            _itemIcon.SetItemIcon(_avatarBonusItemMasterVO);
            _possessionItemIcon.SetItemIcon(_avatarBonusItemMasterVO);

            var possessionNum = _avatarBonusItemMasterVO.have_num;
            // Rounds up a percentage of the avatar level: level 7 with bonus_ratio 50 gives 350 /
            // 100 = 3.5, shown as 4.
            int avatarDropBonusLevel = (int)Math.Ceiling(targetAvatarVO.level * targetAvatarVO.master.bonus_ratio / 100f);
            var possessionText = _avatarBonusItemMasterVO.name + "の所持数: " + possessionNum;
            if (possessionNum > 0)
            {
                // Previews the stock after use, such as 3→2; with no stock only the current count
                // is shown.
                possessionText += "→" + (possessionNum - 1);
            }
            _possessionText.text = possessionText;
            // The period is divided by 24, 60 and 60, treating it as seconds: 259200 becomes 3
            // days.
            _descriptionText.text = "<color=red>" + targetAvatarVO.master.name + "</color>に" + App.core.gameInfoVO.expire_days_for_avatar_bonus_period / 24 / 60 / 60 + "日間の宝運を付与します。\n宝運レベルは<color=red>" + avatarDropBonusLevel + "</color>です。\nよろしいですか？";
            _decideButton.interactable = possessionNum > 0;
        }

        public void OnClickDecideButton()
        {
            if (_targetAvatarVO.has_drop_bonus)
            {
                var window = YesNoWindow.Build("確認", "既に宝運が付与されているため、期間を" + App.core.gameInfoVO.expire_days_for_avatar_bonus_period / 24 / 60 / 60 + "日間延長します。\nよろしいですか？", AddAvatarBonus, null, "はい", "いいえ", true);
                WindowManager.OpenWithModal(window);
            }
            else
            {
                AddAvatarBonus();
            }
        }

        private void AddAvatarBonus()
        {
            // The local item count drops only inside the confirm window's callback, which runs
            // after the server returns and the player presses confirm.
            App.proxy.avatarProxy.AddDropBonus(_targetAvatarVO.id, newAvatarVO =>
            {
                var unitVO = App.core.unitVOs.FirstOrDefault(vo => vo.avatar_id == _targetAvatarVO.id);
                // 付与したアバターを装備したユニットがいれば再セットする
                if (unitVO != null)
                {
                    // Only the unit wearing this avatar is passed for reloading, and the confirm
                    // window waits until that load finishes.
                    var targetUnits = new List<int>();
                    targetUnits.Add(unitVO.id);
                    App.proxy.unitProxy.LoadSelfUnits(() =>
                    {
                        var confirmWindow = ConfirmWindow.Build("確認", newAvatarVO.master.name + "に宝運を付与しました。", () =>
                        {
                            var avatarBonusItemVO = App.core.items.First(vo => vo.item_code == _avatarBonusItemMasterVO.code);
                            avatarBonusItemVO.num--;
                            AnimationClose();
                            _callback(newAvatarVO);
                        });
                        WindowManager.OpenWithModal(confirmWindow);
                    }, targetUnits);
                }
                else
                {
                    var confirmWindow = ConfirmWindow.Build("確認", newAvatarVO.master.name + "に宝運を付与しました。", () =>
                    {
                        var avatarBonusItemVO = App.core.items.First(vo => vo.item_code == _avatarBonusItemMasterVO.code);
                        avatarBonusItemVO.num--;
                        AnimationClose();
                        _callback(newAvatarVO);
                    });
                    WindowManager.OpenWithModal(confirmWindow);
                }
            });
        }

        public void OnClickCancelButton()
        {
            AnimationClose();
        }

        /// <summary>
        /// Removes the window's GameObject once the base teardown has run.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
