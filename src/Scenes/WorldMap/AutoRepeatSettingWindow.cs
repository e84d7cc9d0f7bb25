/*
 * Dialog where the player chooses how many times to auto-repeat, previewing how much of the cost
 * resource would remain: action points, or an area item when a code is given. Initialize must run
 * first. It reads the stock, loads the item icon asynchronously, restores the saved count capped
 * at the maximum, and wires the arrow buttons' press and release handlers. Holding an arrow steps
 * the count repeatedly through Invoke with a shrinking delay. The setting button stores and saves
 * the count, reports it to the caller and closes the window.
 */
using System;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    public class AutoRepeatSettingWindow : WindowBase
    {
        [SerializeField]
        ShadingButton _rightButton;
        bool _pushingRightButton;
        [SerializeField]
        ShadingButton _leftButton;
        bool _pushingLeftButton;
        /// <summary>
        /// The hold-to-repeat delay starts at 0.5 s, and UpdateClockUp lowers it by 0.2 s per step
        /// down to this 0.1 s floor; both arrows share the one timer.
        /// </summary>
        const float FIRST_UPDATE_TIME = 0.5f;
        const float MAX_UPDATE_TIME = 0.1f;
        [SerializeField]
        Text _repeatCountText;
        Action<int> _onClickSettingCallBack;
        [SerializeField]
        RawImage _requidItemImage;
        [SerializeField]
        Text _haveItemNumText;
        [SerializeField]
        ShadingButton _settingButton;
        int _haveItemNum;
        int _requidItemNum;
        int _maxRepeatNum;
        int _settingCount;
        float _updateTime = FIRST_UPDATE_TIME;

        public void Initialize(int areaItemCode, int requidItemNum, int maxRepeat, Action<int> onClickSettingCallBack)
        {
            _requidItemNum = requidItemNum;
            _maxRepeatNum = maxRepeat;
            _onClickSettingCallBack = onClickSettingCallBack;
            // Action points are the default resource; a non-zero item code replaces them with that
            // item's count, or 0 if the player holds none.
            _haveItemNum = App.core.playerVO.ap;
            if (areaItemCode != 0)
            {
                if (App.core.items.Exists(a => a.item_code == areaItemCode))
                {
                    _haveItemNum = App.core.items.First(a => a.item_code == areaItemCode).num;
                }
                else
                {
                    _haveItemNum = 0;
                }
                // Hidden until the async load callback assigns the texture, so nothing shows
                // before it arrives.
                _requidItemImage.enabled = false;
                SceneLoader.Instance.LoadAssetBundleAsync(App.core.itemMasters[areaItemCode].asset_bundle_icon_path,
                                                          (asset) =>
                {
                    _requidItemImage.enabled = true;
                    _requidItemImage.texture = (Texture2D)asset;
                });
            }
            // Only the upper bound is enforced; a saved 0 shows as 0 with the setting button
            // disabled.
            if (AutoRepeatSetting.Instance.auto_repeat_count > maxRepeat)
            {
                SetData(maxRepeat);
            }
            else
            {
                SetData(AutoRepeatSetting.Instance.auto_repeat_count);
            }
            _rightButton.onPressed = OnClickRight;
            _rightButton.onReleased = UpRight;
            _pushingRightButton = false;
            _leftButton.onPressed = OnClickLeft;
            _leftButton.onReleased = UpLeft;
            _pushingLeftButton = false;
        }

        void SetData(int settingCount)
        {
            _settingCount = settingCount;
            _repeatCountText.text = _settingCount + "回";
            // Previews the stock after all runs: 10 held, 3 per run and 4 runs gives "10 → -2",
            // with the result in red.
            _haveItemNumText.text = _haveItemNum + " → <color=red>" + (_haveItemNum - (_settingCount * _requidItemNum)) + "</color>";
            _rightButton.interactable = AbleToRight();
            _leftButton.interactable = AbleToLeft();
            _settingButton.interactable = _settingCount == 0 ? false : true;
        }

        public void OnClickRight()
        {
            _pushingRightButton = true;
            _updateTime = FIRST_UPDATE_TIME;
            OnRight();
        }

        public void OnRight()
        {
            if (!AbleToRight() || !_pushingRightButton) return;
            SetData(_settingCount + 1);
            // Invoke names the method by string, so renaming OnRight breaks the repeat. The delay
            // is read before UpdateClockUp shortens it, which gives gaps of 0.5, 0.3 and then 0.1
            // s.
            Invoke("OnRight", _updateTime);
            UpdateClockUp();
        }

        public void UpRight()
        {
            // Cancels the pending step; clearing the flag also stops a call that is already due.
            if (IsInvoking("OnRight"))
            {
                CancelInvoke("OnRight");
            }
            _pushingRightButton = false;
        }

        bool AbleToRight()
        {
            return _settingCount < _maxRepeatNum;
        }

        public void OnClickLeft()
        {
            _updateTime = FIRST_UPDATE_TIME;
            _pushingLeftButton = true;
            OnLeft();
        }

        public void OnLeft()
        {
            if (!AbleToLeft() || !_pushingLeftButton) return;
            SetData(_settingCount - 1);
            Invoke("OnLeft", _updateTime);
            UpdateClockUp();
        }

        public void UpLeft()
        {
            if (IsInvoking("OnLeft"))
            {
                CancelInvoke("OnLeft");
            }
            _pushingLeftButton = false;
        }

        bool AbleToLeft()
        {
            // The lower bound is 1, so the left arrow never reaches 0, though Initialize can set
            // 0.
            return _settingCount > 1;
        }

        void UpdateClockUp()
        {
            _updateTime -= 0.2f;
            if (MAX_UPDATE_TIME > _updateTime)
            {
                _updateTime = MAX_UPDATE_TIME;
            }
        }

        public void OnClickMaxButton()
        {
            SetData(_maxRepeatNum);
        }

        public void OnClickSettingButton()
        {
            // The count is stored and saved before the caller is told, then the window closes with
            // no callback.
            AutoRepeatSetting.Instance.auto_repeat_count = _settingCount;
            AutoRepeatSetting.Instance.Save();
            _onClickSettingCallBack(_settingCount);
            AnimationClose(null);
        }

        public void OnClickCanselButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Destroys the whole window object after the base cleanup.
            Destroy(gameObject);
        }
    }
}
