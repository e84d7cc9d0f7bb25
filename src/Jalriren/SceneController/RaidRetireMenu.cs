/*
 * Holds two callbacks supplied by Initialize and calls them from the close and retire buttons; a
 * button pressed before Initialize, or with a null callback, does nothing.
 */
using System;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// レイド戦の途中終了メニュー（オーナーのみ）
    /// </summary>
    public class RaidRetireMenu : MonoBehaviour
    {
        private Action _onCloseButtonPressed;
        private Action _onRetireButtonPressed;

        /// <summary>
        /// Calling again replaces both callbacks.
        /// </summary>
        public void Initialize(Action onCloseButtonPressed, Action onRetireButtonPressed)
        {
            _onCloseButtonPressed = onCloseButtonPressed;
            _onRetireButtonPressed = onRetireButtonPressed;
        }

        // 閉じる
        public void OnClickCloseButton()
        {
            if (_onCloseButtonPressed != null) _onCloseButtonPressed();
        }

        // 途中終了する
        public void OnClickRetireButton()
        {
            if (_onRetireButtonPressed != null) _onRetireButtonPressed();
        }
    }
}
