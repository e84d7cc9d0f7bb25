/*
 * Saves whether battles run in auto mode; defaults to off.
 */
using UnityEngine;

namespace Jalriren.Core {
	public class BattleAuto : SavableSingleton<BattleAuto> {
		public bool is_auto = false;
	}
}
