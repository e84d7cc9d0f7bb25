/*
 * A single full-screen modal, found lazily under App by name, that blocks taps while raycast is on
 * and forwards them to onClick. raycast maps straight to the Graphic's raycastTarget, and an Image
 * is added when the object has no Graphic.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jalriren.Core;

namespace Scenes.Shared
{
    /// <summary>
    /// 画面全体を覆う透明なモーダル。raycast が true の間だけタップを受け止め、onClick を呼ぶ。
    /// </summary>
    public class CanvasModal : MonoBehaviour, IPointerClickHandler
    {
        private static CanvasModal _instance;

        public static CanvasModal Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Looked up once and cached in a static field.
                    _instance = App.Instance.FindDeep("CanvasModal").GetComponent<CanvasModal>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// タップされた時の処理。raycast を false にしても残るが、呼ばれなくなる。
        /// </summary>
        public Action onClick;

        private Graphic _graphic;
        private Graphic graphic
        {
            get
            {
                if (_graphic == null)
                {
                    _graphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>();
                }
                return _graphic;
            }
        }

        public bool raycast
        {
            get { return graphic.raycastTarget; }
            set { graphic.raycastTarget = value; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // raycast is checked here too, so onClick never runs while it is false.
            if (raycast && onClick != null)
            {
                onClick();
            }
        }
    }
}
