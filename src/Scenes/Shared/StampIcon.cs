/*
 * Shows a stamp image loaded asynchronously from an asset bundle and can wire the button to report
 * the stamp on click. Awake caches the Image child and the Button. Initialize disposes any earlier
 * load subscription before starting the next one, and the load callback disposes the subscription
 * again once the texture is set.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class StampIcon : MonoBehaviour
    {
        private RawImage _stampRawImage = null;
        private Button _button = null;
        private StampMasterVO _stampMasterVO = null;
        private IDisposable _loadSub;

        private void Awake()
        {
            GameObject go = this.FindDeep("Image");
            if (go != null)
            {
                _stampRawImage = go.GetComponent<RawImage>();
            }

            _button = this.GetComponent<Button>();
        }

        public void Initialize(StampMasterVO stampMasterVO, Action<StampMasterVO> onClick = null)
        {
            _stampMasterVO = stampMasterVO;
            DisposeLoadSubscription();

            if (_stampRawImage != null)
            {
                // The image stays hidden until the new texture arrives, so the previous stamp is
                // not shown meanwhile.
                _stampRawImage.enabled = false;
                _loadSub = SceneLoader.Instance.LoadAssetBundleAsync(_stampMasterVO.asset_path, (asset) =>
                {
                    if (_stampRawImage != null)
                    {
                        _stampRawImage.enabled = true;
                        // The as cast yields null when the asset is not a Texture2D, which leaves
                        // the image blank.
                        _stampRawImage.texture = asset as Texture2D;
                    }
                    DisposeLoadSubscription();
                });
            }

            // With no callback, the existing listeners are kept.
            if (_button != null && onClick != null)
            {
                _button.onClick.RemoveAllListeners();
                // The lambda reads the field at click time, so it reports whichever stamp the
                // latest Initialize set.
                _button.onClick.AddListener(() => onClick(_stampMasterVO));
            }
        }

        public void SetMaterial(Material material)
        {
            _stampRawImage.material = material;
        }

        private void DisposeLoadSubscription()
        {
            if (_loadSub != null)
            {
                _loadSub.Dispose();
                _loadSub = null;
            }
        }
    }
}
