using Jalriren.SceneController;

using Scenes.Gacha;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Shared
{
    /// <summary>
    /// Opens the detail window after a held touch on the icon; moving or lifting cancels it.
    /// </summary>
    public class UnitFaceIconHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        UnitFaceIcon _unitFaceIcon;

        /// <summary>
        /// GameObject of ShikihimeDetailWindow.
        /// </summary>
        [SerializeField]
        GameObject _shikihimeDetailWindow;


        /// <summary>
        /// Limit by seconds.
        ///
        /// 何秒長押ししたらウィンドウを開くか指定する.
        /// </summary>
        const float INFO_OPEN_COUNT = 0.6f;

        /// <summary>
        /// Instance will open window when count is up.
        ///
        /// インスタンスは、カウントがクリアしたらウィンドウを開く.
        /// </summary>
        float _count;

        /// <summary>
        /// Flag of detection of a scroll.
        ///
        /// スクロールを検知するフラグ.
        /// </summary>
        private bool _isTap;

        /// <summary>
        /// Touch position
        ///
        /// タッチした位置
        /// </summary>
        Vector2 _touchStartPosition;

        // 誤検知を防ぐ為に、スワイプスクロールして良い最低距離
        const float limitDif = 30;


        /// <summary>
        /// Event Handler	
        ///
        /// イベントハンドラ.
        /// </summary>
        /// <param name="eventData">Event Data.</param>
        public void OnPointerDown(PointerEventData eventData = null)
        {
            // Position is taken from touch 0 via Input, not from eventData, so this needs a touch
            // to be active.
            _isTap = true;
            _touchStartPosition = GetTouchPosition();
        }

        /// <summary>
        /// Event Handler
        ///
        /// イベントハンドラ.
        /// </summary>
        /// <param name="eventData">Event Data.</param>
        public void OnPointerUp(PointerEventData eventData = null)
        {
            _isTap = false;
            _count = 0;
        }

        /// <summary>
        /// The hold is timed here each frame, as pointer events do not fire while a finger stays
        /// still.
        /// </summary>
        void Update()
        {
            if (_isTap)
            {
                // サムネ上を直接タッチしてるか？
                if (CheckTouch() == false)
                {
                    // All fingers lifted without a pointer-up event, e.g. the release happened off
                    // the icon.
                    this.OnPointerUp();
                    return;
                }

                // スクロールが始まっているか
                if (Vector2.Distance(_touchStartPosition, GetTouchPosition()) > limitDif)
                {
                    this.OnPointerUp();
                    return;
                }

                _count += Time.deltaTime;

                if (_count > INFO_OPEN_COUNT)
                {
                    // A unit with max_hp of zero or less gets no window, but the hold is still
                    // reset.
                    if (_unitFaceIcon.unitVO.max_hp > 0)
                    {
                        var win = GameObject.Instantiate<GameObject>(_shikihimeDetailWindow).GetComponent<ShikihimeDetailWindow>();
                        win.Initialize(_unitFaceIcon.unitVO);
                        WindowManager.OpenWithModal(win);
                    }
                    // Resetting stops the window opening again every frame while the finger stays
                    // down.
                    this.OnPointerUp();
                }
            }
        }

        /// <summary>
        /// Check touch value.
        ///
        /// タッチしているかをチェック.
        /// </summary>
        /// <returns><c>true</c>, if touch was checked, <c>false</c> otherwise.</returns>
        public bool CheckTouch()
        {
            return (Input.touchCount != 0);
        }

        /// <summary>
        /// Gets the touch position.
        ///
        /// Touchの位置を取得.
        /// </summary>
        /// <returns>The touch position.</returns>
        public Vector2 GetTouchPosition()
        {
            // Input.GetTouch(0) throws when there is no touch, so callers check touchCount first.
            var touch0 = Input.GetTouch(0);
            return touch0.position;

        }
    }
}
