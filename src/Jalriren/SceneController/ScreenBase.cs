/*
 * Base of screens opened over a scene, with two ways out that both end in Release, which runs
 * Dispose and then destroys the object. Close runs onBeforeClose and removes the screen from
 * ScreenManager first; CloseByReturn runs onBeforeReturn instead.
 */
using System;
using UnityEngine;

namespace Jalriren.SceneController
{
    /// <summary>
    /// シーンの上に重ねて開く画面の基底クラス。ScreenManager で開き、戻る（Return）か閉じる（Close）で消える。
    /// </summary>
    public abstract class ScreenBase : MonoBehaviour
    {
        /// <summary>
        /// ScreenManager.Open で表示する直前に呼ぶ。
        /// </summary>
        public Action onBeforeOpen;

        /// <summary>
        /// ScreenManager.Return でこの画面から戻る直前に呼ぶ。
        /// </summary>
        public Action onBeforeReturn;

        /// <summary>
        /// Close でこの画面を閉じる直前に呼ぶ。
        /// </summary>
        protected virtual Action onBeforeClose
        {
            get { return null; }
        }

        /// <summary>
        /// 戻るボタン（とモーダルのタップ）の処理。既定は前の画面に戻る。
        /// </summary>
        public virtual Action onReturnClick
        {
            // A new delegate is built on every read.
            get { return () => ScreenManager.Return(); }
        }

        /// <summary>
        /// モーダル（画面の外）をタップした時に onReturnClick を呼ぶか。
        /// </summary>
        public virtual bool tapModalToClose
        {
            get { return true; }
        }

        /// <summary>
        /// 閉じて破棄する。ScreenManager の履歴からも外れる。
        /// </summary>
        public virtual void Close()
        {
            if (onBeforeClose != null)
            {
                onBeforeClose();
            }
            ScreenManager.Remove(this);
            Release();
        }

        /// <summary>
        /// Return から呼ぶ。onBeforeReturn を呼んで破棄する。
        /// </summary>
        internal void CloseByReturn()
        {
            if (onBeforeReturn != null)
            {
                onBeforeReturn();
            }
            // Unlike Close, this neither calls ScreenManager.Remove nor runs onBeforeClose.
            Release();
        }

        private void Release()
        {
            Dispose();
            // Unity's overloaded == is false once this object is destroyed, as when a Dispose
            // override already destroyed it, so Destroy is skipped then.
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        protected virtual void Dispose()
        {
            // Dropping both callbacks leaves them holding nothing; an override that skips base
            // keeps them.
            onBeforeOpen = null;
            onBeforeReturn = null;
        }
    }
}
