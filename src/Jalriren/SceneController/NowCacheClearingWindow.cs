/*
 * Clears Unity's asset bundle cache in a coroutine, then closes itself and opens a confirm window
 * that reports whether Caching.ClearCache succeeded. Disposing the window also destroys its
 * GameObject.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// キャッシュクリア中ウィンドウ。開いて1フレーム表示してから追加ダウンロードしたデータを消し、
    /// 閉じて完了を知らせる。消している間は閉じられない。
    /// </summary>
    public class NowCacheClearingWindow : WindowBase
    {
        /// <summary>
        /// 消去中はモーダルをタップしても閉じない
        /// </summary>
        public override Action onClickModal
        {
            get { return null; }
        }

        private void Start()
        {
            StartCoroutine(ClearCache());
        }

        private IEnumerator ClearCache()
        {
            // Waiting one frame lets the window draw before the synchronous ClearCache call.
            yield return null;

            var cleared = Caching.ClearCache();
            AnimationClose();

            var message = cleared ? "キャッシュクリアが完了しました。" : "キャッシュクリアに失敗しました。\n時間をおいて再度お試しください。";
            WindowManager.OpenWithModal(ConfirmWindow.Build("キャッシュクリア", message), true);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
