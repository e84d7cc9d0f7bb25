using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.Core;
using Jalriren.UI;

namespace Scenes.Event
{
    /// <summary>
    /// Base of the garden's season-event components. EventCheck runs the first event whose period
    /// holds now, and that event hands the login chain on through _callback; with no event open
    /// the chain goes on at once.
    /// </summary>
    public abstract class GardenEventBase : MonoBehaviour
    {
        protected Action _callback;

        public abstract void SetSeasonEventButton(ShadingButton button);

        protected abstract List<GardenEventListItem> CreateEventList();

        public void EventCheck(Action callback)
        {
            _callback = callback;

            DateTime now = App.Now;
            foreach (var eventListItem in CreateEventList())
            {
                if (eventListItem.IsOpen(now))
                {
                    eventListItem.Execute();
                    return;
                }
            }

            if (_callback != null)
            {
                _callback();
            }
        }
    }
}
