using System;
using UnityEngine;
using UnityEngine.UI;

using Jalriren.SceneController;
using Jalriren.Core;


namespace Scenes.WorldMap {

    /// <summary>
    /// Worldmap - Speed Ticket Use Info Window
    /// </summary>
    public class SpeedTicketUseInfoWindow : WindowBase {
        #region Field
        /// <summary>
        /// 必要な通貨数
        /// </summary>
        [SerializeField]
        private Text _needCurrencyNum;

        /// <summary>
        /// 現在所持通貨数
        /// </summary>
        [SerializeField]
        private Text _haveCurrencyNum;

        /// <summary>
        /// 使用コールバック
        /// </summary>
        private System.Action _useSpeedTicket;
        #endregion

        #region Method
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="needCurrencyNum">Need currency number.</param>
        /// <param name="useSpeedTicket">Use speed ticket.</param>
        public void Initialize(int needCurrencyNum, System.Action useSpeedTicket) {
            _needCurrencyNum.text = needCurrencyNum.ToString();
            // Shows the player's current AP next to the needed amount, for comparison.
            _haveCurrencyNum.text = App.core.playerVO.ap.ToString();
            _useSpeedTicket = useSpeedTicket;
        }

        /// <summary>
        /// OKボタン
        /// </summary>
        public void OnClickDecisionButton() {
            // The use callback runs before the window closes, so the request is already sent while
            // the close animation plays.
            _useSpeedTicket();
            AnimationClose();
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public void OnclickCancelButton() {
            AnimationClose();
        }

        /// <summary>
        /// 破棄
        /// </summary>
        protected override void Dispose()
        {
            // The base dispose runs first, then the whole window object is destroyed, since every
            // window is a fresh instance.
            base.Dispose();

            // 格納したオブジェクトを破棄
            Destroy (gameObject);
        }
        #endregion
    }
}
