/*
 * Builds an inactive full-screen tint object whose Button forwards each tap to the onClick field.
 * Show activates it. Hide deactivates it and then destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 画面全体を覆う半透明のモーダル。ウィンドウの後ろに置くか、単独で通信中の操作止めに使う。
    /// Build で毎回作るので、Hide で破棄する。
    /// </summary>
    public class WindowModal : MonoBehaviour
    {
        private static readonly Color MODAL_COLOR = new Color(0f, 0f, 0f, 0.5f);

        /// <summary>
        /// モーダルをタップした時の処理
        /// </summary>
        public Action onClick;

        /// <summary>
        /// 非表示のモーダルを作って返す
        /// </summary>
        public static WindowModal Build()
        {
            // Created with a RectTransform and left inactive. Build gives it no parent, so the
            // caller must place it before Show.
            var go = new GameObject("WindowModal", typeof(RectTransform));
            go.SetActive(false);
            var image = go.AddComponent<Image>();
            image.color = MODAL_COLOR;
            var modal = go.AddComponent<WindowModal>();
            go.AddComponent<Button>().onClick.AddListener(modal.OnClick);
            return modal;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Deactivating first hides it at once, because Destroy removes the object only at the
            // end of the frame.
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        private void OnClick()
        {
            if (onClick != null)
            {
                onClick();
            }
        }
    }
}
