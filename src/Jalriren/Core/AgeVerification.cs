/*
 * Persists one age-restriction category as an int, starting at NONE (-1).
 */
using UnityEngine;

namespace Jalriren.Core {
	public class AgeVerification : SavableSingleton<AgeVerification> {
		public enum AGETYPE { NONE = -1, AGE_TYPE_NO_RESTRICTED = 0, AGE_TYPE_UNDER16 = 1, AGE_TYPE_UNDER20 = 2}
		public int ageType = (int)AGETYPE.NONE;
	}
}
