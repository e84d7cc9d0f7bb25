using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalriren.UI
{
	/// <summary>
	/// Tells a horizontal swipe over this object: a drag that ends more than _minDistance to the
	/// left or right of where it began.
	/// </summary>
	public class Swipe : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField]
		private float _minDistance = 50f;

		public Action onSwipeLeft;
		public Action onSwipeRight;

		private Vector2 _beginPosition;

		public void OnBeginDrag(PointerEventData eventData)
		{
			_beginPosition = eventData.position;
		}

		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			var distance = eventData.position.x - _beginPosition.x;
			if (distance < -_minDistance) {
				if (onSwipeLeft != null) onSwipeLeft();
			} else if (distance > _minDistance) {
				if (onSwipeRight != null) onSwipeRight();
			}
		}
	}
}
