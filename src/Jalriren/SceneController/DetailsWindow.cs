/*
 * Shows a character's detail panel: the name with its ruby reading placed beside it, a message and
 * description text, and a character prefab loaded from an asset bundle. Either Initialize overload
 * fills the texts through SetData, which also hides the shared main overlay, and then starts the
 * image load. Closing by the button or by tapping the modal background goes through OnClickClose,
 * which turns the overlay back on before the close animation.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class DetailsWindow : WindowBase
    {
        private const float BackNameNum = 1.5f;

        [SerializeField]
        private Text _bigName = null;

        [SerializeField]
        private Text _smalName = null;

        [SerializeField]
        private Text _descriptionText = null;

        [SerializeField]
        private Text _serif = null;

        [SerializeField]
        private Transform _characterParent = null;

        public override Action onClickModal
        {
            get
            {
                return () =>
                {
                    this.OnClickClose();
                };
            }
        }

        /// <summary>
        /// The texts come from the master entry looked up by the unit's shikihime_code, but the
        /// image path is taken from the unit itself.
        /// </summary>
        public void Initialize(UnitVO unitVO)
        {
            ShikihimeMasterVO shikihimeVO = App.core.shikihimeMasters[unitVO.shikihime_code];
            SetData(shikihimeVO);
            SetCharacterImage(unitVO.face_scene_image_path);
        }

        public void Initialize(ShikihimeMasterVO shikihimeVO)
        {
            SetData(shikihimeVO);
            SetCharacterImage(shikihimeVO.face_scene_image_path);
        }

        private void SetData(ShikihimeMasterVO shikihimeVO)
        {
            this._bigName.text = shikihimeVO.name;
            RectTransform rectTransform = this._smalName.rectTransform;
            // Moves the ruby label right by the big name's font size times (name length -
            // BackNameNum); for font size 40 and a 3-character name that is 40 × 1.5 = 60.
            rectTransform.anchoredPosition = new Vector2(this._bigName.fontSize * (shikihimeVO.name.Length - BackNameNum), 0f);
            this._smalName.text = shikihimeVO.ruby;
            // The width is set after the text so that preferredWidth measures the new ruby string.
            rectTransform.sizeDelta = new Vector2(this._smalName.preferredWidth, rectTransform.sizeDelta.y);

            // テキスト
            this._serif.text = shikihimeVO.full_message;
            this._descriptionText.text = shikihimeVO.full_description;

            // オーバーレイ消す
            App.sceneLoader.mainOverlayGO.SetActive(false);
        }

        private void SetCharacterImage(string imagePath)
        {
            SceneLoader.Instance.LoadAssetBundleAsync(imagePath, (asset) =>
            {
                var obj = (GameObject)Instantiate(asset);
                // Passing false keeps the prefab's local position and scale under the parent
                // instead of its world placement.
                obj.transform.SetParent(_characterParent, false);
            });
        }

        //--------------------------------------------------
        // ボタンイベント
        //--------------------------------------------------
        public void OnClickClose()
        {
            App.sceneLoader.mainOverlayGO.SetActive(true);
            this.AnimationClose();
        }

        //--------------------------------------------------
        // Dispose
        //--------------------------------------------------
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(this.gameObject);
        }
    }
}
