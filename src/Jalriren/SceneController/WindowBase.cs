/*
 * Moves each window through Closed, Opening, Opened, Closing and back to Closed by tweening a
 * CanvasGroup's alpha with GoTween. AnimationOpen fades the window in. AnimationClose tells
 * WindowManager that closing has started, fades out, then calls Close. Close reports the window
 * closed and calls Dispose. Only one tween is kept at a time, and each transition destroys the
 * previous one first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ウィンドウの基底クラス。WindowManager から開き、Close で閉じて Dispose する。
    /// </summary>
    public abstract class WindowBase : MonoBehaviour
    {
        public enum Mode
        {
            Opening,
            Opened,
            Closing,
            Closed,
        }

        public enum WindowType
        {
            Confirm,
            YesNo,
        }

        private const float DEFAULT_DURATION = 0.2f;

        /// <summary>
        /// Starts as Closed, so both Close and AnimationClose return at once on a window that was
        /// never opened.
        /// </summary>
        private Mode _mode = Mode.Closed;
        private GoTween _tween;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// 開くアニメーションが終わった時に呼ぶ。
        /// </summary>
        public Action onAfterOpen;

        #region プロパティ
        public Mode mode
        {
            get { return _mode; }
        }

        public virtual WindowType windowType
        {
            get { return WindowType.Confirm; }
        }

        /// <summary>
        /// モーダル（ウィンドウの外）をタップした時の処理。null なら何もしない。
        /// </summary>
        public virtual Action onClickModal
        {
            // Each get returns a new delegate that starts AnimationClose. WindowManager calls it
            // for taps on the modal, but only while the window is Opened.
            get { return () => AnimationClose(); }
        }

        public string titleText
        {
            get { return this.FindDeep("TitleText").GetComponent<Text>().text; }
            set { this.FindDeep("TitleText").GetComponent<Text>().text = value; }
        }

        public string mainText
        {
            get { return this.FindDeep("MainText").GetComponent<Text>().text; }
            set { this.FindDeep("MainText").GetComponent<Text>().text = value; }
        }

        private CanvasGroup canvasGroup
        {
            get
            {
                // Found or added on first use, so a window prefab needs no CanvasGroup of its own
                // to be faded.
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
                }
                return _canvasGroup;
            }
        }
        #endregion

        protected virtual void Awake()
        {
        }

        #region ウィンドウコントロール

        /// <summary>
        /// フェードインして開く
        /// </summary>
        public void AnimationOpen(float duration = DEFAULT_DURATION)
        {
            // Destroys a running close tween first, so its completion cannot call Close after the
            // window has reopened.
            DestroyTween();
            gameObject.SetActive(true);
            _mode = Mode.Opening;
            // Set to 0 before the tween so the window never shows at full opacity for a frame. It
            // then eases to 1 over duration seconds (0.2 by default) with QuintOut.
            canvasGroup.alpha = 0f;

            var config = new GoTweenConfig();
            config.floatProp("alpha", 1f);
            config.setEaseType(GoEaseType.QuintOut);
            config.onComplete(tween =>
            {
                _tween = null;
                // Alpha is forced to exactly 1 and the mode becomes Opened before onAfterOpen
                // runs, so the window already accepts presses during that callback.
                canvasGroup.alpha = 1f;
                _mode = Mode.Opened;
                if (onAfterOpen != null)
                {
                    onAfterOpen();
                }
            });
            _tween = Go.to(canvasGroup, duration, config);
        }

        /// <summary>
        /// フェードアウトしてから閉じる。cutInOut を渡すとその立ち絵も同時に画面外へ退場させる。
        /// 開閉中・閉じた後に呼んでも何もしない。
        /// </summary>
        public void AnimationClose(CutInOut cutInOut = null)
        {
            if (_mode == Mode.Closing || _mode == Mode.Closed)
            {
                return;
            }
            DestroyTween();
            _mode = Mode.Closing;
            // WindowManager is told before the fade begins, so a window opened with
            // isTouchableAfterModalClose has no modal during the whole fade.
            WindowManager.OnClosing(this);

            if (cutInOut != null)
            {
                // The cut-in slides to x = -1024, keeping its current anchored y, over the same
                // 0.2 seconds as the fade.
                cutInOut.StartFadeOut(DEFAULT_DURATION, new Vector2(-1024f, cutInOut.transform.GetRectTransform().anchoredPosition.y));
            }

            var config = new GoTweenConfig();
            config.floatProp("alpha", 0f);
            config.setEaseType(GoEaseType.QuintIn);
            config.onComplete(tween =>
            {
                _tween = null;
                // Close runs only after the fade finishes.
                Close();
            });
            _tween = Go.to(canvasGroup, DEFAULT_DURATION, config);
        }

        /// <summary>
        /// アニメーション無しで閉じる
        /// </summary>
        public void Close()
        {
            if (_mode == Mode.Closed)
            {
                return;
            }
            DestroyTween();
            _mode = Mode.Closed;
            WindowManager.OnClosed(this);
            Dispose();
        }

        #endregion

        /// <summary>
        /// 解放。派生クラスは base.Dispose() の後で自分の GameObject を破棄する。
        /// </summary>
        protected virtual void Dispose()
        {
            DestroyTween();
            onAfterOpen = null;
        }

        private void DestroyTween()
        {
            if (_tween != null)
            {
                _tween.destroy();
                _tween = null;
            }
        }
    }
}
