using System;

namespace Scenes.Event
{
    /// <summary>
    /// One season event of a GardenEventBase: its period and what it does on the login check.
    /// </summary>
    public class GardenEventListItem
    {
        private DateTime _beginningAt;
        private DateTime _endAt;
        private Action _action;

        public void Initialize(DateTime beginningAt, DateTime endAt, Action action)
        {
            _beginningAt = beginningAt;
            _endAt = endAt;
            _action = action;
        }

        /// <summary>
        /// The start is included and the end excluded, as the season buttons count them.
        /// </summary>
        public bool IsOpen(DateTime now)
        {
            return now.CompareTo(_beginningAt) >= 0 && now.CompareTo(_endAt) < 0;
        }

        public void Execute()
        {
            if (_action != null)
            {
                _action();
            }
        }
    }
}
