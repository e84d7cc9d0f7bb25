/*
 * Shows one key ring as an icon whose parts are found by child name and are each optional: the
 * image, a level label, the face of the unit wearing it and a favourite star. Initialize fills
 * them from a player key ring or, with fewer parts, from master data. The icon texture is loaded
 * asynchronously from an asset bundle; any earlier pending load is disposed first, so only the
 * latest request sets the texture. SetShadow and SetMaterial restyle the image for list states.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using System.Collections.Generic;
using System;

namespace Scenes.Shared
{
    public class KeyRingIcon: MonoBehaviour
    {
        private RawImage _keyRingIconRawImage;
        private Text _statusText;
        private UnitFaceIcon _equipmentUnitFaceIcon;
        private Image _favoriteIcon;

        /// <summary>
        /// Last ring given to Initialize; the master-data overload leaves it unchanged.
        /// </summary>
        public KeyRingVO _keyRingVO = null;
        /// <summary>
        /// Subscriptions of the load in flight, or null when none is pending.
        /// </summary>
        private List<IDisposable> _loadSubs;

        void Awake()
        {
            //	アイコン画像表示部分
            GameObject iconObject = this.FindDeep("Icon");
            // Each child is looked up by name; a missing child leaves its field null and the
            // matching step in Initialize is skipped.
            if (iconObject != null)
            
            _keyRingIconRawImage = iconObject.GetComponent<RawImage>();
            
            GameObject equipmentIconObject = this.FindDeep("UnitFaceIcon");
            if(equipmentIconObject != null)
           
            _equipmentUnitFaceIcon = equipmentIconObject.GetComponent<UnitFaceIcon>();

            //ステータス表示部分
            GameObject textObject = this.FindDeep("StatusText");
            if (textObject != null)
                _statusText = textObject.GetComponent<Text>();

            //お気入りアイコン
            GameObject starObject = this.FindDeep("FavoriteIcon");
            if (starObject != null)
                _favoriteIcon = starObject.GetComponent<Image>();
        }

        public void Initialize(KeyRingVO keyRingVO, bool equipIconOn = true)
        {
            _keyRingVO = keyRingVO;

            SetKeyRingIcon(_keyRingVO.master.asset_bundle_keyring_icon_path);

            if (_statusText != null)
            {
                _statusText.text = "Lv." + _keyRingVO.level;
            }

            if (_equipmentUnitFaceIcon != null)
            {
                // Resets any earlier gray shadow when a recycled icon is refilled; this only
                // happens on icons that have a face icon.
                _keyRingIconRawImage.color = Color.white;

                var unitVO = App.core.unitVOs.Find(x => x.id == _keyRingVO.unit_id);
                // The face is hidden when no owned unit has the ring's unit_id or when the caller
                // turns it off.
                if ( unitVO == null || !equipIconOn )
                {
                    _equipmentUnitFaceIcon.gameObject.SetActive(false);
                }
                else
                {
                    _equipmentUnitFaceIcon.gameObject.SetActive(true);
                    _equipmentUnitFaceIcon.Initialize(unitVO);
                }
            }
            //アイコンが設定されているか
            if(_favoriteIcon != null)
            {
                _favoriteIcon.gameObject.SetActive(keyRingVO.favorited);
            }
        }

        public void Initialize(KeyRingMasterVO keyRingMasterVO)
        {
            SetKeyRingIcon(keyRingMasterVO.asset_bundle_keyring_icon_path);

            if (_equipmentUnitFaceIcon != null)
            {
                _equipmentUnitFaceIcon.gameObject.SetActive(false);
            }
        }

        public void SetKeyRingIcon(string keyRingIconPath)
        {
            // Cancels an earlier load so a slower, older request cannot overwrite the new texture.
            DisposeLoadSubscription();

            if (_keyRingIconRawImage != null)
            {
                var tmpPath = new List<string>();
                tmpPath.Add(keyRingIconPath);
                // The image stays hidden until the texture arrives, so no stale picture shows
                // meanwhile.
                _keyRingIconRawImage.enabled = false;
                _loadSubs = Jalriren.Core.SceneLoader.Instance.LoadAssetBundlesAsync(tmpPath, assets =>
                {
                    // Unity's overloaded null check: skips the texture if the icon was destroyed
                    // while loading.
                    if (this != null)
                    {
                        _keyRingIconRawImage.enabled = true;
                        // The loaded assets are keyed by the requested path.
                        _keyRingIconRawImage.texture = (Texture2D)assets[keyRingIconPath];
                    }
                    DisposeLoadSubscription();
                });
            }
        }

        private void DisposeLoadSubscription()
        {
            if (_loadSubs != null)
            {
                foreach (var sub in _loadSubs)
                {
                    if (sub != null)
                        sub.Dispose();
                }
                // Clears and drops the list so a second call is a no-op.
                _loadSubs.Clear();
                _loadSubs = null;
            }
        }

        public void SetShadow(bool isActive)
        {
            if (isActive)
            {
                // Gray tint marks a ring that does not meet the list's condition; white restores
                // it.
                _keyRingIconRawImage.color = Color.gray;
            }
            else
            {
                _keyRingIconRawImage.color = Color.white;
            }
        }

        public void SetMaterial(Material material, Material textMaterial)
        {
            if (_keyRingIconRawImage != null)
            {
                _keyRingIconRawImage.material = material;
            }

            if (_statusText != null)
            {
                _statusText.material = textMaterial;
            }
        }
    }
}
