/*
 * Shows and hides a covering modal with a message, an optional loading image and optional tips.
 * Show and both hide paths cancel any pending delayed HideNow, so the latest call decides:
 * Hide(true) followed by Show within 0.3 seconds leaves the modal open.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;

namespace Jalriren.Core
{
    /// <summary>
    /// 通信中・読み込み中に画面を覆うモーダル。文言と、あればTIPS（文章と画像）を出す。
    /// </summary>
    public class HTTPConnectionModal : MonoBehaviour
    {
        /// <summary>
        /// Hide(true) で閉じるまでの秒数。続けて通信する時にモーダルがちらつかないようにする。
        /// </summary>
        private const float HIDE_WAIT_SECONDS = 0.3f;

        [SerializeField]
        private Text _text;
        [SerializeField]
        private GameObject _loadingImageGO;
        [SerializeField]
        private GameObject _tipsGO;
        [SerializeField]
        private Text _tipsText;
        [SerializeField]
        private RawImage _tipsImage;

        public void Show(string text = " 通信中", bool isImageShow = true, TipsVO tipsVO = null)
        {
            CancelInvoke("HideNow");
            gameObject.SetActive(true);
            _text.text = text;
            _loadingImageGO.SetActive(isImageShow);

            if (tipsVO == null)
            {
                // The early return leaves the previous tips text and image in place, hidden under
                // the inactive tips object.
                _tipsGO.SetActive(false);
                return;
            }
            _tipsGO.SetActive(true);
            _tipsText.text = tipsVO.content;
            // 画像のTIPSは読み込み済みの画像がある時だけ出す
            Texture2D texture = string.IsNullOrEmpty(tipsVO.image_path) ? null : SceneLoader.Instance.FindAsset<Texture2D>(tipsVO.image_path);
            // The texture is assigned even when null, so an image from an earlier Show does not
            // stay on screen.
            _tipsImage.texture = texture;
            _tipsImage.gameObject.SetActive(texture != null);
        }

        public void Hide(bool wait = false)
        {
            if (wait)
            {
                Invoke("HideNow", HIDE_WAIT_SECONDS);
            }
            else
            {
                HideNow();
            }
        }

        private void HideNow()
        {
            // Clears every pending delayed call, including a second one queued by calling
            // Hide(true) twice.
            CancelInvoke("HideNow");
            gameObject.SetActive(false);
        }
    }
}
