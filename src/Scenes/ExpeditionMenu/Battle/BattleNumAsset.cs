/*
 * Holds sprite arrays, single sprites and a background object, all assigned in the Inspector for
 * other code to read; it has no methods of its own.
 */
using UnityEngine;

namespace Scenes.ExpeditionMenu.Battle
{
    public class BattleNumAsset : MonoBehaviour
    {
        public Sprite[] dm;
        public Sprite[] o_dm;
        public Sprite[] hl;
        public Sprite[] hl_mp;
        public Sprite[] o_po;
        public Sprite[] o_mp;
        public GameObject criticalBg;
        public Sprite doubleAttack;
        public Sprite counterAttack;
        public Sprite chaseAttack;
    }
}
