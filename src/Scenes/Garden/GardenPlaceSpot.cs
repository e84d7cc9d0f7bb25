using UnityEngine;

namespace Scenes.Garden {

    /// <summary>
    /// A spot beside a garden building where a character can stand, and the way it faces there.
    /// </summary>
    public class GardenPlaceSpot : MonoBehaviour {

        public GardenUnit3d.Direction direction;
    }
}
