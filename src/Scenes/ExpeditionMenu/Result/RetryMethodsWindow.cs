/*
 * Offers two retry choices. Each button runs its callback from Initialize, if set, and then closes
 * the window; the close button only closes it.
 */
using System;
using UnityEngine;
using Jalriren.SceneController;

namespace Scenes.ExpeditionMenu.Result
{
    public class RetryMethodsWindow : WindowBase
    {
        private Action _normalRetryCallback;
        private Action _easyModeRetryCallback;

        public void Initialize(Action normalRetryCallback, Action easyModeRetryCallback)
        {
            _normalRetryCallback = normalRetryCallback;
            _easyModeRetryCallback = easyModeRetryCallback;
        }

        public void OnClickNormalRetryButton()
        {
            if (_normalRetryCallback != null) _normalRetryCallback();
            AnimationClose();
        }

        public void OnClickEasyModeRetryButton()
        {
            if (_easyModeRetryCallback != null) _easyModeRetryCallback();
            AnimationClose();
        }

        public void OnClickClose()
        {
            AnimationClose();
        }
    }
}
