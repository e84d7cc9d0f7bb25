/*
 * Base class for the root controller of a scene. Enter plays the scene's BGM and fades its root
 * CanvasGroup in, and Quit fades it out, each raising before and complete events around the fade.
 * Subclasses override the properties to choose the name, BGM, display type and return behaviour,
 * and hook OnEnterCompleteLocal or OnQuitCompleteLocal for work after the fades. Dispose stops a
 * running fade and closes every ScreenManager screen when the scene is left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// シーンのルートに置くコントローラーの基底クラス
    /// </summary>
    public abstract class SceneControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Chosen per scene; the startup and download scenes use Title, and Main is the default.
        /// </summary>
        public enum DisplayType
        {
            Title,
            Main,
            Fullscreen,
            Battle,
        }

        /// <summary>
        /// bgmName がこの値のシーンでは BGM を止める。
        /// </summary>
        protected const string bgmNone = "none";

        /// <summary>
        /// Seconds for both the Enter and Quit fades.
        /// </summary>
        private const float FADE_DURATION = 0.3f;

        /// <summary>
        /// Raised by the CallOn methods; ClearCallbacks drops all subscribers at once.
        /// </summary>
        public event Action onBeforeEnter;
        public event Action onEnterComplete;
        public event Action onBeforeQuit;
        public event Action onQuitComplete;

        /// <summary>
        /// true ならシーンを離れる時に破棄せず CachedScenes に置いておく。
        /// </summary>
        public bool isTransitionCache = false;

        /// <summary>
        /// Main のシーンで、読み込み終わりに通信中モーダルを閉じるか。
        /// </summary>
        public bool isHideWhenSceneLoaded = true;

        private CanvasGroup _rootCanvasGroup;
        private GoTween _fadeTween;

        #region overridable

        public virtual string sceneName
        {
            // Defaults to the object's own name, so Awake then writes the same name back
            // unchanged.
            get { return gameObject.name; }
        }

        /// <summary>
        /// null なら入った時に BGM を変えない。
        /// </summary>
        public virtual string bgmName
        {
            get { return null; }
        }

        public virtual DisplayType displayType
        {
            get { return DisplayType.Main; }
        }

        /// <summary>
        /// 戻るボタンでこのシーンに戻ってくる処理。null ならこのシーンは戻り先に積まれない。
        /// </summary>
        public virtual Action returnThisScene
        {
            get { return null; }
        }

        public virtual bool ableToReturnButton
        {
            get { return false; }
        }

        #endregion

        public CanvasGroup rootCanvasGroup
        {
            get
            {
                if (_rootCanvasGroup == null)
                {
                    // Adds a CanvasGroup when the root has none, so Fade always has something to
                    // animate.
                    _rootCanvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
                }
                return _rootCanvasGroup;
            }
        }

        /// <summary>
        /// シーンで読み込んだアセット（アセットバンドル名 → アセット）
        /// </summary>
        protected Dictionary<string, UnityEngine.Object> assetMap
        {
            // Returns SceneLoader's map directly, so every scene reads and writes the same
            // dictionary.
            get { return SceneLoader.Instance.assetBundleNameToAssetMap; }
        }

        #region MonoBehaviour

        /// <summary>
        /// SceneLoader はシーンの GameObject をシーン名で探すので、名前をシーン名に揃える。
        /// </summary>
        protected virtual void Awake()
        {
            gameObject.name = sceneName;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnApplicationPause(bool pauseStatus)
        {
            // Passes no resume action, so the base override does nothing; subclasses call the
            // two-argument form with their own action.
            OnApplicationPause(pauseStatus, null);
        }

        /// <summary>
        /// 復帰した時（pauseStatus が false）に onResume を呼ぶ。
        /// </summary>
        protected void OnApplicationPause(bool pauseStatus, Action onResume)
        {
            if (!pauseStatus && onResume != null)
            {
                onResume();
            }
        }

        #endregion

        #region Enter / Quit

        /// <summary>
        /// BGM を替え、ルートの CanvasGroup を不透明までフェードしてから完了を通知する。
        /// </summary>
        public virtual void Enter()
        {
            CallOnBeforeEnter();
            PlayBGM();
            // Order: onBeforeEnter, BGM change, fade to opaque, then OnEnterCompleteLocal before
            // onEnterComplete, so the subclass finishes its setup before listeners run.
            Fade(1f, () =>
            {
                OnEnterCompleteLocal();
                CallOnEnterComplete();
            });
        }

        /// <summary>
        /// ルートの CanvasGroup を透明までフェードしてから完了を通知する。
        /// </summary>
        public virtual void Quit()
        {
            CallOnBeforeQuit();
            // Quit reverses the completion order: listeners get onQuitComplete before
            // OnQuitCompleteLocal runs.
            Fade(0f, () =>
            {
                CallOnQuitComplete();
                OnQuitCompleteLocal();
            });
        }

        protected virtual void OnEnterCompleteLocal()
        {
        }

        protected virtual void OnQuitCompleteLocal()
        {
        }

        protected void CallOnBeforeEnter()
        {
            if (onBeforeEnter != null)
            {
                onBeforeEnter();
            }
        }

        protected void CallOnEnterComplete()
        {
            if (onEnterComplete != null)
            {
                onEnterComplete();
            }
        }

        protected void CallOnBeforeQuit()
        {
            if (onBeforeQuit != null)
            {
                onBeforeQuit();
            }
        }

        protected void CallOnQuitComplete()
        {
            if (onQuitComplete != null)
            {
                onQuitComplete();
            }
        }

        /// <summary>
        /// The events are field-like, so the class itself can assign null to drop every subscriber.
        /// </summary>
        public void ClearCallbacks()
        {
            onBeforeEnter = null;
            onEnterComplete = null;
            onBeforeQuit = null;
            onQuitComplete = null;
        }

        /// <summary>
        /// Drops only the enter-complete subscribers and leaves the other three events.
        /// </summary>
        public void ClearEventOnEnterComplete()
        {
            onEnterComplete = null;
        }

        #endregion

        /// <summary>
        /// シーンを離れる時の後始末。開いている Screen はこのシーンのものなので閉じる。
        /// </summary>
        public virtual void Dispose()
        {
            // Stops any running fade before the scene is left.
            if (_fadeTween != null)
            {
                _fadeTween.destroy();
                _fadeTween = null;
            }
            ScreenManager.CloseAllScreen();
        }

        private void PlayBGM()
        {
            // bgmNone stops the music, null or empty keeps whatever is playing, and any other name
            // plays that track.
            if (bgmName == bgmNone)
            {
                SoundManager.Instance.StopBGM();
            }
            else if (!string.IsNullOrEmpty(bgmName))
            {
                SoundManager.Instance.PlayBGM(bgmName);
            }
        }

        private void Fade(float alpha, Action onComplete)
        {
            // A running fade is destroyed before the new one starts, so only one tween drives the
            // alpha.
            if (_fadeTween != null)
            {
                _fadeTween.destroy();
            }
            var config = new GoTweenConfig();
            config.floatProp("alpha", alpha);
            config.onComplete(tween =>
            {
                _fadeTween = null;
                // The final alpha is set directly before onComplete, which is called without a
                // null check, so callers must pass one.
                rootCanvasGroup.alpha = alpha;
                onComplete();
            });
            _fadeTween = Go.to(rootCanvasGroup, FADE_DURATION, config);
        }
    }
}
