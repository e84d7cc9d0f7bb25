/*
 * Shows one bonus item's icon, name and count. The stored close action runs from the close button,
 * or from a modal click through onClickModal. When the current battle's repeatNum is above zero,
 * the window closes itself after one second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using Jalriren.Core;

namespace Scenes.ExpeditionMenu.Result
{
    public class ResultBonusWindow : WindowBase
    {
        [SerializeField]
        private ItemIcon _itemIcon;
        [SerializeField]
        private Text _itemNameText;
        [SerializeField]
        private Text _rewardNumtext;

        private Action _closeAction;

        public override Action onClickModal { get { return OnClickCloseButton; } }

        public void Initialize(ItemVO itemVO, Action closeAction)
        {
            _itemIcon.Initialize(itemVO.master, null);
            _itemNameText.text = itemVO.master.name;
            _rewardNumtext.text = itemVO.num.ToString();
            _closeAction = closeAction;

            if (App.core.currentBattleVO.repeatNum > 0)
            {
                // The auto-close is scheduled by method name, so the string must match
                // OnClickCloseButton.
                Invoke("OnClickCloseButton", 1f);
            }
        }

        public void OnClickCloseButton()
        {
            if (_closeAction != null) _closeAction();

            // A manual close cancels the pending auto-close, so the close action does not run a
            // second time.
            if (IsInvoking()) CancelInvoke();
            AnimationClose();
        }

        protected override void Dispose()
        {
            base.Dispose();
            // The object is destroyed after base disposal, so each window instance is used once.
            Destroy(gameObject);
        }
    }
}
