using System;
using Jalriren.Core;
using Scenes.Shared;

namespace Scenes.Event
{
    /// <summary>
    /// The unit filter used on event character lists. The filter state is shared with the unit
    /// menu, so the state found on Initialize can be put back with SetBeforeStatus.
    /// </summary>
    public class ShikihimeFilterList : UnitFilterList
    {
        private bool _beforeFavoriteToggleIsOn;
        private int _beforeCurrentShowType;
        private int _beforeToggleStatus;
        private bool _hasBeforeStatus;

        public new void Initialize(Action onValueChanged)
        {
            var status = SavableSingleton<UnitFilterStatus>.Instance;
            _beforeFavoriteToggleIsOn = status.favoriteToggleIsOn;
            _beforeCurrentShowType = status.currentShowType;
            _beforeToggleStatus = status.toggleStatus;
            _hasBeforeStatus = true;

            base.Initialize(onValueChanged);
        }

        public void SetBeforeStatus()
        {
            if (!_hasBeforeStatus)
            {
                return;
            }
            var status = SavableSingleton<UnitFilterStatus>.Instance;
            status.favoriteToggleIsOn = _beforeFavoriteToggleIsOn;
            status.currentShowType = _beforeCurrentShowType;
            status.toggleStatus = _beforeToggleStatus;
            status.Save();
        }
    }
}
