/*
 * Lets the player pick how many affection items to deliver and sends them. UpdateData is the one
 * place that sets the chosen count and refreshes the texts and buttons, and the arrows move the
 * count by one between 0 and the held number. OnClickDecide sends the count through tanabataProxy;
 * on reply it closes this window and opens a confirmation that carries onDelivered.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;

namespace Scenes.Event
{
    /// <summary>
    /// Chooses how much affection to hand over and delivers it; the server gives spirit medals in
    /// return.
    /// </summary>
    public class TanabataSendItemWindow : WindowBase
    {
        // コンポーネント

        [SerializeField]
        private Text _sendNumText;

        [SerializeField]
        private Text _haveNumText;

        [SerializeField]
        private ShadingButton _rightButton;

        [SerializeField]
        private ShadingButton _leftButton;

        [SerializeField]
        private ShadingButton _decideButton;

        private Action _onDelivered;
        /// <summary>
        /// Read once in Initialize and not refreshed while the window is open.
        /// </summary>
        private int _haveNum;
        private int _sendNum;

        //　初期化　//////////////////////////

        public void Initialize(Action onDelivered)
        {
            _onDelivered = onDelivered;

            // Affection is the item of kind 44; holding none counts as zero.
            ItemVO itemVO = App.core.items.Find(a => a.master.kind == (int)ItemMasterVO.ITEM_KIND.VOTE_TIKET);
            _haveNum = itemVO == null ? 0 : itemVO.num;

            UpdateData(0);
        }

        private void UpdateData(int sendNum)
        {
            _sendNum = sendNum;
            _sendNumText.text = _sendNum.ToString();
            // Shows the held and remaining amounts: holding 5 with 2 chosen reads 5→3.
            _haveNumText.text = _haveNum + "→" + (_haveNum - _sendNum);
            _rightButton.interactable = _sendNum < _haveNum;
            _leftButton.interactable = _sendNum > 0;
            // Decide needs at least one item and no more than are held; with 0 held, every button
            // is off.
            _decideButton.interactable = _sendNum > 0 && _sendNum <= _haveNum;
        }

        //　ボタン　//////////////////////////

        public void OnClickRight()
        {
            if (_sendNum < _haveNum)
            {
                UpdateData(_sendNum + 1);
            }
        }

        public void OnClickLeft()
        {
            if (_sendNum > 0)
            {
                UpdateData(_sendNum - 1);
            }
        }

        public void OnClickDecide()
        {
            // Rejects any count outside the range from 1 to the held number, even if the button
            // was pressed.
            if (_sendNum <= 0 || _sendNum > _haveNum)
            {
                return;
            }

            // Disabled before the request so a second tap cannot send again while waiting for the
            // reply.
            _decideButton.interactable = false;
            // A copy, so the message reports the count actually sent even if the arrows change
            // _sendNum before the reply.
            int sendNum = _sendNum;
            App.proxy.tanabataProxy.Delivery(sendNum, (rewardNum) =>
            {
                var confirmWin = ConfirmWindow.Build("確認", "慈愛を" + sendNum + "個届けました\n黄金精霊勲章を" + rewardNum + "個もらいました", _onDelivered, "閉じる");
                AnimationClose(null);
                WindowManager.OpenWithModal(confirmWin);
            });
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
