/*
 * Keeps the resume and withdraw callbacks passed to Initialize and runs the matching one when its
 * button handler is called. Before Initialize, or with a null callback, a handler does nothing.
 */
using System;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ソロバトルの中断メニュー
    /// </summary>
    public class SoloSuspendMenu : MonoBehaviour
    {
        private Action _onResumeButtonPressed;
        private Action _onWithdrawButtonPressed;

        public void Initialize(Action onResumeButtonPressed, Action onWithdrawButtonPressed)
        {
            // A second Initialize replaces both callbacks instead of adding to them.
            _onResumeButtonPressed = onResumeButtonPressed;
            _onWithdrawButtonPressed = onWithdrawButtonPressed;
        }

        // 再開
        public void OnClickResumeButton()
        {
            if (_onResumeButtonPressed != null) _onResumeButtonPressed();
        }

        // 帰還（戦闘棄権）
        public void OnClickWithdrawButton()
        {
            if (_onWithdrawButtonPressed != null) _onWithdrawButtonPressed();
        }
    }
}
