/*
 * Saves the unit list filter state: favorite toggle, show type and toggle status.
 */
using UnityEngine;

namespace Jalriren.Core {
	public class UnitFilterStatus : SavableSingleton<UnitFilterStatus> {
		public bool favoriteToggleIsOn = false;
		public int currentShowType = 1;
		public int toggleStatus = -1;
	}
}
