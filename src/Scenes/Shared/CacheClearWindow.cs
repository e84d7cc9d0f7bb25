/*
 * Confirmation window for clearing the cache. Yes closes it and opens a newly instantiated
 * clearing-progress window modally; No just closes it. Dispose destroys the object after base
 * teardown.
 */
using Jalriren.SceneController;
using Jalriren.UI;
using UnityEngine;

namespace Scenes.Shared
{
    public class CacheClearWindow : WindowBase
    {
        /// <summary>
        /// キャッシュクリア処理中ウィンドウPrefab
        /// </summary>
        [SerializeField]
        private GameObject _nowCacheClearingWindowPrefab;

        /// <summary>
        /// Okが押された時
        /// </summary>
        public void OnClickYesButton()
        {
            AnimationClose();
            // A fresh progress window is instantiated on each Yes and opened while this one is
            // still animating closed.
            var window = Instantiate(_nowCacheClearingWindowPrefab).GetComponent<NowCacheClearingWindow>();
            WindowManager.OpenWithModal(window);
        }

        /// <summary>
        /// Noが押された時
        /// </summary>
        public void OnClickNoButton()
        {
            AnimationClose();
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(this.gameObject);
        }
    }
}
