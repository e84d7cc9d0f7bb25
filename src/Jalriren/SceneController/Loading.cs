/*
 * Loading indicator that can be hidden outright or faded by setting one alpha on every Graphic
 * beneath it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 読み込み中の表示
    /// </summary>
    public class Loading : MonoBehaviour
    {
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 表示している画像と文字の不透明度を alpha にする
        /// </summary>
        public void SetAlphaColor(float alpha)
        {
            // Passing true includes inactive children, so parts shown later already carry the same
            // alpha.
            foreach (var graphic in GetComponentsInChildren<Graphic>(true))
            {
                var color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }
    }
}
