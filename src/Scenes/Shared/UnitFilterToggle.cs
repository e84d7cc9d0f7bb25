/*
 * A clickable on/off marker that shows its image only while on. A click does not change the state
 * by itself: OnClick forwards to the callback set by Initialize, and the owner decides new states
 * through SetStatus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    /// <summary>
    /// Unitをfilterする時使うToggle
    /// </summary>
    public class UnitFilterToggle : MonoBehaviour
    {
        /// <summary>
        /// 画像
        /// </summary>
        [SerializeField]
        private Image _graphic;

        /// <summary>
        /// クリックイベント
        /// </summary>
        private Action _onClick;

        /// <summary>
        /// ONかOFFか
        /// </summary>
        [SerializeField]
        private bool _isOn = true;

        public bool isOn
        {
            get
            {
                return _isOn;
            }
        }

        private void Awake()
        {
            // Makes the image match the serialized starting state before any owner calls
            // SetStatus.
            _graphic.enabled = _isOn;
        }

        /// <summary>
        /// 初期化をする
        /// </summary>
        /// <param name="onClick">クリック時の処理</param>
        public void Initialize(Action onClick)
        {
            _onClick = onClick;
        }

        /// <summary>
        /// The only way the state changes, and it keeps the image in step with it.
        /// </summary>
        public void SetStatus(bool status)
        {
            _isOn = status;
            _graphic.enabled = _isOn;
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        public void OnClick()
        {
            // Relies on Initialize having set the callback before the first click.
            _onClick();
        }

    }
}
