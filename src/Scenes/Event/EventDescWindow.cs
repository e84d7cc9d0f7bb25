using System;
using Jalriren.SceneController;

namespace Scenes.Event
{
    /// <summary>
    /// Describes an event. Opened after the event's tutorial it carries the login chain on when it
    /// closes; opened from a banner it has no callback.
    /// </summary>
    public class EventDescWindow : WindowBase
    {
        private Action _callback;

        public void Initialize(Action callback)
        {
            _callback = callback;
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            if (_callback != null)
            {
                _callback();
                _callback = null;
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
