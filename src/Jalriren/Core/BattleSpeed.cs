/*
 * Saves whether double battle speed is on; defaults to off.
 */
using UnityEngine;

namespace Jalriren.Core {
	public class BattleSpeed : SavableSingleton<BattleSpeed> {
		public bool is_speedx2 = false;
	}
}
