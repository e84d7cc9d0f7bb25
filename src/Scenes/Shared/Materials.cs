/*
 * Holds four Inspector-assigned material references for other components to fetch and apply.
 */
using UnityEngine;

namespace Scenes.Shared
{
    public class Materials : MonoBehaviour
    {
        public Material grayScele;
        public Material bright;
        public Material sepia;
        public Material battleUnitIcon;
    }
}
