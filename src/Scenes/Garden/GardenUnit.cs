/*
 * The on-screen 2D counterpart of a GardenUnit3d. Each frame the 3D unit's Execute picks an
 * animation command through SetAnimCommand and then calls UpdatePosture, which moves this object
 * to the projected 3D position and plays the matching directional clip. A tap either collects
 * pending stamina (AP) through the garden proxy, or triggers a surprise reaction, the focus
 * callback and the click callback. A drag moves the 3D unit directly while its AI is held in the
 * Transport state. Initialize relies on the movie clip found in Awake.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.SwfMovieClip;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Garden {

    public class GardenUnit : GardenObject {

        [SerializeField]
        GameObject _mark;

        [SerializeField]
        GameObject _apMark;

        ShikihimeMovieClip _movieClip;

        UnitVO _unitVO;

        GardenUnit3d _unit3d;

        /// <summary>
        /// _animCmd is the base command, such as "walk". _animCmdRaw is the full clip name last
        /// started, with its "_b" or "_f" suffix, and it is compared so the same clip is not
        /// restarted every frame.
        /// </summary>
        string _animCmd;
        string _animCmdRaw;

        bool _isDrag;

        bool _markFlag;
        float _markTime;

        int _haveAp;

        Action< UnitVO, int > _onClick;
        GardenBuilding3d _currentSpot;
        void Awake() {
            _movieClip = GetComponentInChildren< ShikihimeMovieClip >();
        }

        public void Initialize(GardenUnit3d unit3d, UnitVO unitVO, Action< UnitVO, int > onClick, MovieClipAsset chipAsset, Camera uiCamera, float baseHeight, int haveAp) {
            Initialize(uiCamera, baseHeight);

            this._unit3d = unit3d;
            this._unitVO = unitVO;

            this._movieClip.gameObject.name = unitVO.name;
            this._movieClip.Initialize(chipAsset);

            this._onClick = onClick;

            this._animCmd = "walk";
            // Clearing the raw name makes the first UpdatePosture call start a clip.
            this._animCmdRaw = string.Empty;

            this._haveAp = haveAp;
            this._apMark.SetActive(haveAp > 0);
        }

        /// <summary>
        /// OnClick invokes this with the unit's anchored position and Vector2.zero. The getter is
        /// private, so only this class reads it.
        /// </summary>
        public Action< Vector2, Vector2 > setFocusPosition { private get; set; }

        /// <summary>
        /// Execute only counts down the surprise mark, which OnClick shows for 1 second.
        /// </summary>
        public override void Execute() {
            if (this._markFlag) {
                this._markTime -= Time.deltaTime;
                if (this._markTime <= 0) {
                    this._mark.SetActive(false);
                    this._markFlag = false;
                }
            }
        }

        public void SetAnimCommand(string cmd, GardenBuilding3d currentSpot = null) {
            _currentSpot = currentSpot;
            this._animCmd = cmd;
        }

        /// <summary>
        /// "_b" clips are used for the UP directions and "_f" clips for DOWN; RIGHT passes reverse
        /// = true and LEFT passes false. With NONE, the yaw of src picks the pair: for example,
        /// 100° gives "_f" with true, 200° gives "_f" with false, and 350° wraps to "_b" with true,
        /// the same as 0–45°.
        /// </summary>
        public void UpdatePosture(Transform src, GardenUnit3d.Direction directionType = GardenUnit3d.Direction.NONE) {
            this.transform.localPosition = Calculate2D(src.position);
            switch (directionType) {
                case GardenUnit3d.Direction.RIGHT_UP:
                    GotoAndPlay(this._animCmd + "_b", true);
                    break;
                case GardenUnit3d.Direction.RIGHT_DOWN:
                    GotoAndPlay(this._animCmd + "_f", true);
                    break;
                case GardenUnit3d.Direction.LEFT_UP:
                    GotoAndPlay(this._animCmd + "_b", false);
                    break;
                case GardenUnit3d.Direction.LEFT_DOWN:
                    GotoAndPlay(this._animCmd + "_f", false);
                    break;
                case GardenUnit3d.Direction.NONE:
                    float eulerYAngle = src.localRotation.eulerAngles.y;
                    if (eulerYAngle <= 45.0f) {
                        GotoAndPlay(this._animCmd + "_b", true);
                    } else if (eulerYAngle <= 135.0f) {
                        GotoAndPlay(this._animCmd + "_f", true);
                    } else if (eulerYAngle <= 225.0f) {
                        GotoAndPlay(this._animCmd + "_f", false);
                    } else if (eulerYAngle <= 315.0f) {
                        GotoAndPlay(this._animCmd + "_b", false);
                    } else {
                        GotoAndPlay(this._animCmd + "_b", true);
                    }
                    break;
            }
        }

        /// <summary>
        /// A new clip starts only when the full name changes, so a call every frame leaves the
        /// running clip alone, while the reverse flag is applied on every call. "down" clips are
        /// started with false where other commands pass true, and their completion callback chains
        /// "down_f_end" only for "down_f". The callback given for "attack" shakes the 2D object of
        /// the spot passed to SetAnimCommand, if there is one.
        /// </summary>
        void GotoAndPlay(string cmdRaw, bool reverse) {
            if (this._animCmdRaw != cmdRaw) {
                if (this._animCmd == "down") {
                    this._movieClip.GotoAndPlay(cmdRaw, false, 1.0f, () => {
                        if (cmdRaw == "down_f") {
                            this._movieClip.GotoAndPlay(cmdRaw + "_end", true, 1.0f, null);
                        }
                    });
                } else if (this._animCmd == "attack") {
                    this._movieClip.GotoAndPlay(cmdRaw, true, 1.0f, () => {
                        if(this._currentSpot != null) _currentSpot.gb2d.Shake();
                    });
                } else {
                    this._movieClip.GotoAndPlay(cmdRaw, true, 1.0f);
                }
                this._animCmdRaw = cmdRaw;
            }
            this._movieClip.reverse = reverse;
        }

        /// <summary>
        /// A drag in progress suppresses the tap. With pending AP, the amount gained is the
        /// player's AP read in the proxy callback minus the AP read before the request. For
        /// example, 40 before and 50 after reports 10. A difference of 0 or less shows the message
        /// for being at the upper limit.
        /// </summary>
        public void OnClick() {
            if (!this._isDrag) {
                if(this._haveAp > 0){
                    var oldAp = App.core.playerVO.ap;
                    App.proxy.gardenProxy.ReceiveGardenAp(
                        () => {
                            this._apMark.SetActive(false);
                            this._haveAp = 0;
                            // ApDanced tells the 3D AI to stop its AP dance loop and return to
                            // Stay.
                            this._unit3d.SetAIState(GardenUnit3d.AIState.ApDanced);
                            var _addAp = App.core.playerVO.ap - oldAp;
                            if(_addAp > 0){
                                var dialog = ConfirmWindow.Build("確認",this._unitVO.name+"が、スタミナを"+_addAp+"くれました",null, "閉じる");
                                WindowManager.OpenWithModal(dialog, true);
                            }else{
                                var dialog = ConfirmWindow.Build("確認",this._unitVO.name+"が、スタミナをくれましたが\n上限値なので受け取れませんでした",null, "閉じる");
                                WindowManager.OpenWithModal(dialog, true);
                            }
                        }
                    );
                }else{
                    // With no AP, the 3D unit enters Surprise, the mark is shown for 1 second, the
                    // view is asked to focus on this unit, and the click callback receives the
                    // unit's data with 0.
                    this._unit3d.SetAIState(GardenUnit3d.AIState.Surprise);
                    this._mark.SetActive(true);
                    this._markFlag = true;
                    this._markTime = 1.0f;
                    if (this.setFocusPosition != null) {
                        this.setFocusPosition(this.GetComponent<RectTransform>().anchoredPosition, Vector2.zero);
                    }
                    if (this._onClick != null) {
                        this._onClick(this._unitVO, 0);
                    }
                }
            }
        }

        public void OnChangeGardenBuilding(List< int > spotIds) {
            this._unit3d.OnChangeGardenBuilding(spotIds);
        }

        /// <summary>
        /// Transport stops the navigation agent, and it stays in that state until OnEndDrag, so the
        /// AI does not fight the drag.
        /// </summary>
        public override void OnBeginDrag(PointerEventData pointerEventData) {
            this._unit3d.SetAIState(GardenUnit3d.AIState.Transport);
            this._isDrag = true;
        }

        public override void OnDrag(PointerEventData pointerEventData) {
            // The pointer's screen position is converted to a 3D point and written straight onto
            // the 3D unit's transform.
            this._unit3d.transform.position = Calculate3D(pointerEventData.position);
        }

        public override void OnEndDrag(PointerEventData pointerEventData) {
            this._unit3d.transform.position = Calculate3D(pointerEventData.position);
            // Transported becomes Stay on the 3D unit's next Execute, so the unit restarts its
            // routine from where it was dropped.
            this._unit3d.SetAIState(GardenUnit3d.AIState.Transported);
            this._isDrag = false;
        }
    }
}
