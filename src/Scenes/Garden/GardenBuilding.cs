using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Garden {

    /// <summary>
    /// The 2D on-screen side of a placed garden object. It follows its GardenBuilding3d. While the
    /// garden is being edited a tap selects it, and a long press lets it be dragged to another
    /// place; a drop where it cannot stand puts it back where it was.
    /// </summary>
    public class GardenBuilding : GardenObject, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

        /// <summary>
        /// Seconds a press must last to pick the object up.
        /// </summary>
        const float LONG_TAP_TIME = 0.5f;

        [SerializeField]
        RawImage _image;

        [SerializeField]
        GameObject _guideGO;

        public GardenBuilding3d gb3d;

        public bool enableEdit { get; set; }

        public bool isSelected { get; set; }

        public Action< GardenBuilding > onClickCallBack;
        public Action< GardenBuilding > onLongTapCallBack;
        public Action< GardenBuilding > onDragCallBack;
        public Action onDragEndCallBack;

        GardenObjectVO _gardenObjectVO;

        GoTween _shakeTween;

        GardenScrollRect _scrollRect;

        bool _isPressing;
        float _pressTime;
        bool _isLongTapped;
        bool _isDrag;
        Vector3 _beforeDragPos;

        public GardenObjectVO gardenObjectVO {
            get { return this._gardenObjectVO; }
        }

        /// <summary>
        /// Whether the object may stand where it is now.
        /// </summary>
        public bool ableToSet {
            get { return this.gb3d.AbleToSet(); }
        }

        public void Initialize(GardenObjectVO vo, Camera uiCamera, float baseHeight) {
            Initialize(uiCamera, baseHeight);
            this._gardenObjectVO = vo;
            this._scrollRect = GetComponentInParent< GardenScrollRect >();

            this._image.GetRectTransform().sizeDelta = vo.texPixel;
            SceneLoader.Instance.LoadAssetBundleAsync(vo.itemMaster.asset_bundle_icon_path, (asset) => {
                this._image.texture = asset as Texture2D;
            });
            UpdateReverse();
            SetGuideActive(false);
        }

        public override void Execute() {
            this.transform.localPosition = Calculate2D(this.gb3d.transform.position);

            if (this._isPressing && !this._isLongTapped && this.enableEdit) {
                this._pressTime += Time.deltaTime;
                if (this._pressTime >= LONG_TAP_TIME) {
                    this._isLongTapped = true;
                    if (this.onLongTapCallBack != null) this.onLongTapCallBack(this);
                }
            }
        }

        public void SetGuideActive(bool active) {
            this._guideGO.SetActive(active);
        }

        /// <summary>
        /// An inverted object is drawn mirrored.
        /// </summary>
        public void UpdateReverse() {
            var scale = this._image.transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (this._gardenObjectVO.inversed ? -1.0f : 1.0f);
            this._image.transform.localScale = scale;
        }

        /// <summary>
        /// Moves the 3D side to the garden floor under a screen position.
        /// </summary>
        public void Update3DPos(Vector2 screenPosition) {
            this.gb3d.transform.position = Calculate3D(screenPosition);
        }

        /// <summary>
        /// Where the object's tiles show in this object's parent, at its rounded position.
        /// </summary>
        public List< Vector2 > GetTile2DPosList() {
            var result = new List< Vector2 >();
            var parent = this.gb3d.transform.parent;
            foreach (var tile in this.gb3d.GetTilePosList(this.gb3d.RoundPos())) {
                result.Add(Calculate2D(parent.TransformPoint(tile)));
            }
            return result;
        }

        /// <summary>
        /// Shakes the picture, as when a character strikes the object.
        /// </summary>
        public void Shake() {
            DisposeShakeTween();
            this._shakeTween = Go.to(this._image.transform, 0.25f, new GoTweenConfig().shake(new Vector3(5.0f, 0.0f), GoShakeType.Position));
            this._shakeTween.setOnCompleteHandler(t => DisposeShakeTween());
        }

        public void DisposeShakeTween() {
            if (this._shakeTween != null) {
                this._shakeTween.destroy();
                this._shakeTween = null;
            }
        }

        public void OnPointerDown(PointerEventData pointerEventData) {
            this._isPressing = true;
            this._pressTime = 0.0f;
            this._isLongTapped = false;
        }

        /// <summary>
        /// A long press let go without a drag ends the pick-up as a drop would.
        /// </summary>
        public void OnPointerUp(PointerEventData pointerEventData) {
            this._isPressing = false;
            if (this._isLongTapped && !this._isDrag) {
                if (this.onDragEndCallBack != null) this.onDragEndCallBack();
            }
        }

        /// <summary>
        /// Outside editing, and after a long press or a drag, a tap does nothing.
        /// </summary>
        public void OnPointerClick(PointerEventData pointerEventData) {
            if (!this.enableEdit || this._isLongTapped || this._isDrag) return;
            this.isSelected = !this.isSelected;
            if (this.onClickCallBack != null) this.onClickCallBack(this);
        }

        /// <summary>
        /// Only a picked-up object is dragged; any other drag scrolls the garden.
        /// </summary>
        public override void OnBeginDrag(PointerEventData pointerEventData) {
            if (this.enableEdit && this._isLongTapped) {
                this._isDrag = true;
                this._beforeDragPos = this.gb3d.transform.localPosition;
            } else if (this._scrollRect != null) {
                this._scrollRect.OnBeginDrag(pointerEventData);
            }
        }

        public override void OnDrag(PointerEventData pointerEventData) {
            if (this._isDrag) {
                Update3DPos(pointerEventData.position);
                if (this.onDragCallBack != null) this.onDragCallBack(this);
            } else if (this._scrollRect != null) {
                this._scrollRect.OnDrag(pointerEventData);
            }
        }

        public override void OnEndDrag(PointerEventData pointerEventData) {
            if (this._isDrag) {
                this._isDrag = false;
                this._isLongTapped = false;
                this.gb3d.transform.localPosition = this.gb3d.RoundPos();
                if (!this.gb3d.AbleToSet()) {
                    this.gb3d.transform.localPosition = this._beforeDragPos;
                }
                if (this.onDragCallBack != null) this.onDragCallBack(this);
                if (this.onDragEndCallBack != null) this.onDragEndCallBack();
            } else if (this._scrollRect != null) {
                this._scrollRect.OnEndDrag(pointerEventData);
            }
        }
    }
}
