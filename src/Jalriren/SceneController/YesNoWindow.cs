/*
 * A yes/no dialog made from WindowManager's prefab: Build instantiates it, and Initialize sets its
 * texts and callbacks. A button press or a modal tap is accepted only while the window is Opened.
 * It runs the chosen callback first, then closes the window with the fade or at once. Dispose
 * empties both callbacks, runs the base cleanup, then destroys the GameObject.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// はい／いいえ ウィンドウクラス
    /// </summary>
    public class YesNoWindow : WindowBase
    {
        #region メンバー
        private Button _yesButton;
        private Button yesButton
        {
            get
            {
                if (_yesButton == null)
                {
                    // Looked up by child name once and cached. Awake and Initialize both reach the
                    // buttons through these properties.
                    _yesButton = this.FindDeep("YesButton").GetComponent<Button>();
                }
                return _yesButton;
            }
        }

        private Button _noButton;
        private Button noButton
        {
            get
            {
                if (_noButton == null)
                {
                    _noButton = this.FindDeep("NoButton").GetComponent<Button>();
                }
                return _noButton;
            }
        }

        /// <summary>
        /// true ならボタンを押した時にアニメーションして閉じる
        /// </summary>
        private bool _animation;
        #endregion

        #region プロパティ
        public override WindowType windowType
        {
            get { return WindowType.YesNo; }
        }

        /// <summary>
        /// Start as empty delegates, so they can be invoked without a null check.
        /// </summary>
        protected Action onYesClick = () => { };
        protected Action onNoClick = () => { };

        /// <summary>
        /// モーダルのタップは「いいえ」と同じ
        /// </summary>
        public override Action onClickModal
        {
            // Returns OnClickNo itself, so a modal tap goes through the same Opened check and also
            // closes the window.
            get { return OnClickNo; }
        }
        #endregion

        #region 初期化
        protected override void Awake()
        {
            base.Awake();
            // Listeners are added once here. They call through the onYesClick and onNoClick
            // fields, so Initialize can set those fields later.
            yesButton.onClick.AddListener(OnClickYes);
            noButton.onClick.AddListener(OnClickNo);
        }
        #endregion

        #region ウィンドウコントロール

        /// <summary>
        /// インスタンスをビルドして返却
        /// </summary>
        public static YesNoWindow Build(string titleStr, string mainStr, Action onYesClick, Action onNoClick = null, string yesStr = "はい", string noStr = "いいえ", bool animation = false)
        {
            var win = GameObject.Instantiate(WindowManager.yesNoWindowPrefab).GetComponent<YesNoWindow>();
            win.Initialize(titleStr, mainStr, onYesClick, onNoClick, yesStr, noStr, animation);
            return win;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(string titleStr, string mainStr, Action onYesClick, Action onNoClick = null, string yesStr = "はい", string noStr = "いいえ", bool animation = false)
        {
            titleText = titleStr;
            mainText = mainStr;
            // Added to the empty default delegates, so a null argument leaves a delegate that does
            // nothing.
            this.onYesClick += onYesClick;
            // Each Initialize call adds to the existing delegates, so calling it twice makes a
            // press run both sets of callbacks.
            this.onNoClick += onNoClick;
            yesButton.FindDeep("Text").GetComponent<Text>().text = yesStr;
            noButton.FindDeep("Text").GetComponent<Text>().text = noStr;
            _animation = animation;
        }

        private void OnClickYes()
        {
            // Ignores presses while opening or closing so the callback does not run twice.
            if (mode != Mode.Opened) return;
            onYesClick();
            CloseWindow();
        }

        private void OnClickNo()
        {
            if (mode != Mode.Opened) return;
            onNoClick();
            CloseWindow();
        }

        private void CloseWindow()
        {
            if (_animation)
            {
                AnimationClose();
            }
            else
            {
                // Without the animation flag (false by default in Build), the window closes and is
                // destroyed during this press.
                Close();
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        protected override void Dispose()
        {
            // Reset to empty delegates rather than null, so an invoke after Dispose does not
            // throw.
            onYesClick = () => { };
            onNoClick = () => { };
            base.Dispose();
            Destroy(gameObject);
        }
        #endregion
    }
}
