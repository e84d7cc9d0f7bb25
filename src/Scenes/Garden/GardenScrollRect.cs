/*
 * A ScrollRect that stops panning once a second finger touches down, and that suppresses its click
 * callback during a drag or a multi-finger touch. Both callbacks are registered together through
 * SetOnScrollCallback. The scroll callback fires at the start of each drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Garden {

    public class GardenScrollRect : ScrollRect, IPointerClickHandler {
        private bool _enableDrag;
        private bool _draging;
        private Action _onClick;
        private Action _onScroll;
        public void SetOnScrollCallback(Action onClick, Action onScroll) {
            this._onClick = onClick;
            this._onScroll = onScroll;
        }

        public override void OnBeginDrag(PointerEventData eventData) {
            base.OnBeginDrag(eventData);
            this._enableDrag = true;
            this._draging = true;
            if (this._onScroll != null) this._onScroll();
        }

        public override void OnDrag(PointerEventData eventData) {
            // Once two or more touches are seen during a drag, dragging stays off for the rest of
            // that drag, because only OnBeginDrag sets the flag again. This keeps a pinch from
            // also panning the view.
            if (this._enableDrag && Input.touchCount >= 2) {
                this._enableDrag = false;
            }

            if (this._enableDrag) {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData) {
            Debug.Log("OnEndDrag called");

            this._draging = false;
            base.OnEndDrag(eventData);
        }

        bool _isTwoTouchCount = false;//複数指のタッチ
        public void OnPointerClick(PointerEventData data) {
            if (this._onClick != null && !this._draging && !this._isTwoTouchCount) this._onClick();
        }

        /// <summary>
        /// The multi-touch flag is set at two or more touches and cleared only when every finger
        /// has lifted. A click that arrives as the last finger of a pinch is released is therefore
        /// still ignored.
        /// </summary>
        void Update()
        {
            if(Input.touchCount >= 2)
            {
                this._isTwoTouchCount = true;
            }
            if(Input.touchCount == 0)
            {
                this._isTwoTouchCount = false;
            }
        }
    }
}
