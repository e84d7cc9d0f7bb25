/*
 * Shows a key-ring ticket reveal. Initialize sets the item icon and a job-name texture, spawns a
 * short-lived particle, starts a fade chain, and loads three key-ring images asynchronously,
 * sliding each one in when it arrives. After a 2 s hold the root CanvasGroup fades out over 1 s;
 * when that ends, the caller's callback runs and Dispose tears everything down. Load handles and
 * tweens are kept in lists so Dispose can cancel them whether or not they have finished.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
    public class GachaKeyRingTicketEffect : MonoBehaviour
    {
        [SerializeField] private ItemIcon _itemIcon = null;
        [SerializeField] private RawImage _jobKindImage = null;
        [SerializeField] private GameObject _particlePrefab = null;
        [SerializeField] private RawImage[] _keyRingImages = null;
        /// <summary>
        /// Indexed by the job kind 1–6 from GetJobKind, so it needs at least seven entries; index 0
        /// is not read.
        /// </summary>
        [SerializeField] private Texture2D[] _jobNameTextures = null;

        private Action _callback = null;
        private GoTweenChain _alphaFadeChain = null;
        /// <summary>
        /// Handles from the asset loads; disposing them in Dispose also covers loads still in
        /// flight.
        /// </summary>
        private List<IDisposable> _loadSubList = new List<IDisposable>();
        private List<GoTween> _tweenList = new List<GoTween>();

        public void Initialize(ItemVO itemVO, Action callback)
        {
            _callback = callback;
            _itemIcon.Initialize(itemVO.master);
            int jobKind = GetJobKind(itemVO.master.kind);
            _jobKindImage.texture = _jobNameTextures[jobKind];

            var particle = Instantiate(_particlePrefab).transform as RectTransform;
            particle.SetParent(transform, false);
            particle.anchoredPosition = new Vector2(20, 100);
            // The particle sits at (20, 100) in this object's space and removes itself after 2 s,
            // apart from Dispose.
            Destroy(particle.gameObject, 2.0f);

            PlayAlphaFadeTween();
            PlayAnimation(jobKind);
        }

        /// <summary>
        /// Maps ticket kinds 1–6 to job kinds 1–6; any other item kind falls back to 1.
        /// </summary>
        private int GetJobKind(int itemKind)
        {
            switch ((ItemMasterVO.ITEM_KIND)itemKind)
            {
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_1: return 1;
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_2: return 2;
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_3: return 3;
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_4: return 4;
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_5: return 5;
                case ItemMasterVO.ITEM_KIND.KEY_RING_TICKET_6: return 6;
                default: return 1;
            }
        }

        private void PlayAlphaFadeTween()
        {
            var fadeConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 0.0f, false)).setEaseType(GoEaseType.CubicIn);
            // Cubic-in easing keeps the fade slow at first; the completion handler is the only
            // place the callback fires.
            _alphaFadeChain = new GoTweenChain().appendDelay(2.0f).append(new GoTween(GetComponent<CanvasGroup>(), 1.0f, fadeConfig));
            _alphaFadeChain.setOnCompleteHandler(t =>
            {
                _callback();
                Dispose();
            });
            _alphaFadeChain.play();
        }

        private void PlayAnimation(int jobKind)
        {
            // Each image path is this prefix plus the job kind, "0" and the image number 1–3, e.g.
            // job kind 4 and the third image give keyring_path + "30403".
            var definePath = AssetBundlePaths.keyring_path + "30";

            for (var i = 0; i < 3; i++)
            {
                // A per-iteration copy so each callback fills its own slot; each image stays
                // hidden until its texture arrives.
                var tmpI = i;
                _keyRingImages[tmpI].enabled = false;
                _loadSubList.Add(SceneLoader.Instance.LoadAssetBundleAsync(definePath + jobKind + "0" + (i + 1),
                    (asset) =>
                    {
                        _keyRingImages[tmpI].enabled = true;
                        _keyRingImages[tmpI].texture = (Texture2D)asset;
                        var tween = _keyRingImages[tmpI].transform as RectTransform;
                        // Moves each image (0, -160) from where it stands over 0.5 s with
                        // quint-out easing.
                        var goTween = tween.anchoredPositionTo(0.5f, new Vector2(0, -160), GoEaseType.QuintOut, true);
                        _tweenList.Add(goTween);
                        goTween.play();
                    }));
            }
        }

        public void Dispose()
        {
            // Stops the slide tweens, disposes the load handles (null entries are skipped) and the
            // fade chain, then destroys the object.
            foreach (var tween in _tweenList)
            {
                tween.destroy();
            }

            foreach (var iDisposable in _loadSubList)
            {
                iDisposable?.Dispose();
            }

            _alphaFadeChain.destroy();
            _alphaFadeChain = null;
            Destroy(gameObject);
        }
    }
}
