/*
 * Keeps the stop and cancel callbacks from Initialize and invokes one per button press. A press
 * before Initialize, or with a null callback, is ignored.
 */
using System;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 自動周回を止めるか確認するメニュー
    /// </summary>
    public class StopAutoRepeatMenu : MonoBehaviour
    {
        private Action _onStopButtonPressed;
        private Action _onCancelButtonPressed;

        public void Initialize(Action onStopButtonPressed, Action onCancelButtonPressed)
        {
            // Calling Initialize again overwrites both callbacks rather than chaining them.
            _onStopButtonPressed = onStopButtonPressed;
            _onCancelButtonPressed = onCancelButtonPressed;
        }

        // 周回をやめる
        public void OnClickStopButton()
        {
            if (_onStopButtonPressed != null) _onStopButtonPressed();
        }

        // 周回を続ける
        public void OnClickCancelButton()
        {
            if (_onCancelButtonPressed != null) _onCancelButtonPressed();
        }
    }
}
