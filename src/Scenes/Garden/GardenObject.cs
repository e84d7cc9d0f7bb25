using UnityEngine;
using UnityEngine.EventSystems;

namespace Scenes.Garden {

    /// <summary>
    /// The 2D on-screen side of a garden object. It maps between the 3D garden, seen through the
    /// main camera, and the UI content it sits in, seen through the menu camera, and takes drags.
    /// </summary>
    public abstract class GardenObject : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

        Camera _uiCamera;

        float _baseHeight;

        protected void Initialize(Camera uiCamera, float baseHeight) {
            this._uiCamera = uiCamera;
            this._baseHeight = baseHeight;
        }

        /// <summary>
        /// One frame of work, run by the garden manager after the 3D side's.
        /// </summary>
        public abstract void Execute();

        public virtual void OnBeginDrag(PointerEventData pointerEventData) {
        }

        public virtual void OnDrag(PointerEventData pointerEventData) {
        }

        public virtual void OnEndDrag(PointerEventData pointerEventData) {
        }

        /// <summary>
        /// The local position in this object's parent at which a 3D world point shows.
        /// </summary>
        protected Vector3 Calculate2D(Vector3 worldPosition) {
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
            Vector2 localPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.transform.parent as RectTransform, screenPosition, this._uiCamera, out localPosition);
            return localPosition;
        }

        /// <summary>
        /// The point of the garden floor (the height of the 3D garden) under a screen position.
        /// </summary>
        protected Vector3 Calculate3D(Vector2 screenPosition) {
            Ray ray = Camera.main.ScreenPointToRay(screenPosition);
            Plane floor = new Plane(Vector3.up, new Vector3(0.0f, this._baseHeight, 0.0f));
            float enter;
            floor.Raycast(ray, out enter);
            return ray.GetPoint(enter);
        }
    }
}
