/*
 * Holds inspector-assigned barrier, defeat and jump effect prefabs, and maps an attribute code to
 * its barrier prefab.
 */
using UnityEngine;

namespace Scenes.ExpeditionMenu.Battle
{
	public class EffectPrefabAsset : MonoBehaviour {

		public GameObject fireBarrierPrefab;
		public GameObject waterBarrierPrefab;
		public GameObject windBarrierPrefab;
		public GameObject holyBarrierPrefab;
		public GameObject curseBarrierPrefab;
		public GameObject breakBarrierPrefab;

		public GameObject enemyDefeatPrefab;
		public GameObject bossDefeatPrefab;

	    public GameObject jumpPrefab;

		public GameObject GetBarrierPrefab (int attribute_kind)
		{
			// Codes 10, 11, 12, 20 and 21 map to fire, water, wind, holy and curse; any other code
			// returns null, and breakBarrierPrefab is never returned here.
			switch (attribute_kind)
			{
				case 10: return fireBarrierPrefab;
				case 11: return waterBarrierPrefab;
				case 12: return windBarrierPrefab;
				case 20: return holyBarrierPrefab;
				case 21: return curseBarrierPrefab;
				default: return null;
			}
		}
	}
}
