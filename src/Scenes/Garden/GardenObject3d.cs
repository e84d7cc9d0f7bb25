using UnityEngine;

namespace Scenes.Garden {

    /// <summary>
    /// The 3D side of a garden object, placed in the garden's own coordinates.
    /// </summary>
    public abstract class GardenObject3d : MonoBehaviour {

        protected void Initialize(string objectName, Vector3 localPosition, Quaternion localRotation) {
            this.gameObject.name = objectName;
            this.transform.localPosition = localPosition;
            this.transform.localRotation = localRotation;
        }

        /// <summary>
        /// One frame of work, run by the garden manager before the 2D side's.
        /// </summary>
        public abstract void Execute();
    }
}
