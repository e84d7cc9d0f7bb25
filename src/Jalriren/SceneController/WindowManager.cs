/*
 * Keeps every open window as a child of the WindowManager object under App, and records the
 * windows in _windows in the order they opened. Each window can have a full-screen modal behind
 * it. OpenWithModal creates the modal before Show, and Show makes the window the last sibling, so
 * the window is drawn above its modal. Windows report back through OnClosing when their close fade
 * starts and OnClosed when they are closed. These two calls remove the modal and the list entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ウィンドウを自分の子に置いてアニメーションで開き、開いている順に管理する。
    /// モーダル付きで開いたウィンドウの後ろには画面全体を覆うモーダルを置き、タップでウィンドウの onClickModal を呼ぶ。
    /// モーダルはウィンドウが閉じ終わるまで後ろを触らせない（isTouchableAfterModalClose なら閉じ始めた時に消す）。
    /// </summary>
    public class WindowManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject _confirmWindowPrefab;
        [SerializeField]
        private GameObject _yesNoWindowPrefab;

        private static WindowManager _instance;

        /// <summary>
        /// 開いているウィンドウ（後ろほど手前）と、その後ろのモーダル（モーダル無しなら null）
        /// </summary>
        private static readonly List<WindowBase> _windows = new List<WindowBase>();
        private static readonly Dictionary<WindowBase, GameObject> _modals = new Dictionary<WindowBase, GameObject>();
        private static readonly HashSet<WindowBase> _touchableAfterModalClose = new HashSet<WindowBase>();

        private static readonly Color MODAL_COLOR = new Color(0f, 0f, 0f, 0.5f);

        public static WindowManager instance
        {
            get
            {
                if (_instance == null)
                {
                    // Found by name under App on first use, then cached in _instance.
                    _instance = App.Instance.FindDeep("WindowManager").GetComponent<WindowManager>();
                }
                return _instance;
            }
        }

        public static GameObject confirmWindowPrefab
        {
            get { return instance._confirmWindowPrefab; }
        }

        public static GameObject yesNoWindowPrefab
        {
            get { return instance._yesNoWindowPrefab; }
        }

        /// <summary>
        /// 後ろにモーダルを置いて開く
        /// </summary>
        public static void OpenWithModal(WindowBase window, bool isTouchableAfterModalClose = false)
        {
            var modal = new GameObject("WindowModal");
            modal.transform.SetParent(instance.transform, false);
            var image = modal.AddComponent<Image>();
            // Half-transparent black over everything behind it. As a Button with an Image it also
            // takes the taps meant for the UI behind it.
            image.color = MODAL_COLOR;
            modal.AddComponent<Button>().onClick.AddListener(() =>
            {
                // 開閉中のタップは受けない
                if (window.mode != WindowBase.Mode.Opened)
                {
                    return;
                }
                // Read again on every press, so whatever the window's override returns at that
                // moment is what runs.
                var onClickModal = window.onClickModal;
                if (onClickModal != null)
                {
                    onClickModal();
                }
            });
            _modals[window] = modal;
            if (isTouchableAfterModalClose)
            {
                _touchableAfterModalClose.Add(window);
            }
            // Show runs after the modal exists, so SetAsLastSibling places the window above it.
            Show(window);
        }

        /// <summary>
        /// モーダル無しで開く
        /// </summary>
        public static void Open(WindowBase window, bool isTouchableAfterModalClose = false)
        {
            Show(window);
        }

        public static void CloseAllWindow()
        {
            // 手前から閉じる。Close の中で一覧から外れるので写しを回す
            var windows = new List<WindowBase>(_windows);
            windows.Reverse();
            foreach (var window in windows)
            {
                // A window whose GameObject is already destroyed equals null under Unity's
                // comparison. For such a window the list entry and modal are cleared directly
                // instead of calling Close.
                if (window != null)
                {
                    window.Close();
                }
                else
                {
                    OnClosed(window);
                }
            }
        }

        /// <summary>
        /// WindowBase.AnimationClose から呼ぶ。isTouchableAfterModalClose で開いていればモーダルを消す。
        /// </summary>
        internal static void OnClosing(WindowBase window)
        {
            // Only windows opened with isTouchableAfterModalClose lose their modal here. The
            // others keep it until OnClosed, so the screen behind them stays blocked during the
            // fade.
            if (_touchableAfterModalClose.Contains(window))
            {
                RemoveModal(window);
            }
        }

        /// <summary>
        /// WindowBase.Close から呼ぶ。一覧から外し、後ろのモーダルを消す。
        /// </summary>
        internal static void OnClosed(WindowBase window)
        {
            // If the window is not in the list or has no modal, that part changes nothing.
            _windows.Remove(window);
            RemoveModal(window);
        }

        private static void RemoveModal(WindowBase window)
        {
            // The touchable flag is dropped together with the modal, so a later OnClosed finds
            // nothing left to remove.
            _touchableAfterModalClose.Remove(window);
            GameObject modal;
            if (_modals.TryGetValue(window, out modal))
            {
                _modals.Remove(window);
                // The stored modal can equal null if Unity has already destroyed it; Destroy is
                // skipped in that case.
                if (modal != null)
                {
                    Destroy(modal);
                }
            }
        }

        private static void Show(WindowBase window)
        {
            // Passing false keeps the prefab's local layout under the manager.
            window.transform.SetParent(instance.transform, false);
            window.transform.SetAsLastSibling();
            _windows.Add(window);
            window.AnimationOpen();
        }
    }
}
