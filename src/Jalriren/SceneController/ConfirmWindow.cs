/*
 * Shows a confirmation dialog built from the prefab that WindowManager holds. Build instantiates
 * the prefab and calls Initialize, which sets the title, body and button label, adds the callback,
 * and keeps the window sized to fit its body text. The close button and the modal click both run
 * onConfirmClick and then AnimationClose, but the close button only does so while mode is Opened.
 * Dispose resets the callback to a no-op, runs the base cleanup and destroys the GameObject.
 */
using Shared;

using System;

using UniRx;

using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 確認ウィンドウクラス
    /// </summary>
    public class ConfirmWindow : WindowBase
    {
        #region メンバー
        /// <summary>
        /// 閉じるボタン
        /// </summary>
        private Button _closeButton;
        /// <summary>
        /// Looks up the child named "CloseButton" once and caches its Button. Awake is the first
        /// caller, so the search happens during startup.
        /// </summary>
        private Button closeButton
        {
            get
            {
                if (_closeButton == null)
                {
                    _closeButton = this.FindDeep("CloseButton").GetComponent<Button>();
                }
                return _closeButton;
            }
        }

        /// <summary>
        /// 閉じるボタンのテキスト
        /// </summary>
        private Text _closeButtonText;
        /// <summary>
        /// Searches only below the close button, so a "Text" child elsewhere in the window is never
        /// picked.
        /// </summary>
        private Text closeButtonText
        {
            get
            {
                if (_closeButtonText == null)
                {
                    _closeButtonText = closeButton.FindDeep("Text").GetComponent<Text>();
                }
                return _closeButtonText;
            }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// ウィンドウタイプ
        /// </summary>
        public override WindowType windowType
        {
            get { return WindowType.Confirm; }
        }

        /// <summary>
        /// 確認時のコールバック
        /// </summary>
        protected Action onConfirmClick = () => { };

        /// <summary>
        /// These are the minimum window size and the padding added around the body text. For
        /// example, text of 300x40 gives 400x296, and the minimums raise that to 432x320.
        /// </summary>
        private int _minX = 432;
        private int _minY = 320;
        private int _difX = 100;
        private int _difY = 256;
        private RectTransform rootRT
        {
            get { return transform as RectTransform; }
        }

        /// <summary>
        /// Builds a new closure on each read, and unlike the close button it does not check mode
        /// before confirming and closing.
        /// </summary>
        public override Action onClickModal
        {
            get
            {
                return () =>
                {
                    if (onConfirmClick != null)
                    {
                        onConfirmClick();
                    }
                    AnimationClose();
                };
            }
        }

        #endregion

        #region 初期化
        protected override void Awake()
        {
            base.Awake();
            // The listener ignores clicks unless mode is Opened, so the callback and the close
            // only start from the opened state.
            closeButton.onClick.AddListener(() =>
            {
                if (mode != Mode.Opened) return;
                if (onConfirmClick != null)
                {
                    onConfirmClick();
                }
                AnimationClose();
            });
        }
        #endregion

        #region ウィンドウコントロール

        /// <summary>
        /// インスタンスをビルドして返却
        /// </summary>
        /// <returns></returns>
        public static ConfirmWindow Build(string titleStr, string mainStr, Action onConfirmClick = null, string closeButtonText = "閉じる")
        {
            var win = GameObject.Instantiate(WindowManager.confirmWindowPrefab).GetComponent<ConfirmWindow>();
            win.Initialize(titleStr, mainStr, onConfirmClick, closeButtonText);
            return win;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(string titleStr, string mainStr, Action onConfirmClick = null, string btnStr = "閉じる")
        {
            titleText = titleStr;
            mainText = mainStr;
            // Uses += rather than =, so calling Initialize again on the same instance stacks
            // callbacks. A null argument leaves the delegate as it was.
            this.onConfirmClick += onConfirmClick;
            closeButtonText.text = btnStr;

            //親RectTransformを広げる
            var textRT = this.FindDeep("MainText").transform as RectTransform;
            // This local shadows the rootRT property, and both refer to the window's own
            // RectTransform.
            RectTransform rootRT = transform as RectTransform;
            // Watches the text's sizeDelta for changes, so the root follows the body text each
            // time layout resizes it, not just once at setup.
            textRT.ObserveEveryValueChanged(a => a.sizeDelta).Subscribe(
                sizeDelta =>
                {
                    float height = sizeDelta.y + _difY;
                    float width = sizeDelta.x + _difX;
                    if (height < _minY)
                    {
                        height = _minY;
                    }
                    if (width < _minX)
                    {
                        width = _minX;
                    }
                    rootRT.sizeDelta = new Vector2(width, height);
                });
        }

        /// <summary>
        /// 解放
        /// </summary>
        protected override void Dispose()
        {
            // Set to an empty action rather than null, so any invocation after disposal does
            // nothing.
            onConfirmClick = () => { };
            base.Dispose();
            Destroy(gameObject);
        }
        #endregion
    }
}
