/*
 * Displays one emblem icon. Awake finds the child parts by name, and Initialize stores the data,
 * starts an asynchronous asset bundle load for the texture, and sets the equipped-unit face and
 * favorite badge. At most one set of load subscriptions is held: a new load disposes the previous
 * set first, and a finished load disposes its own. SetShadow and SetMaterial change only the icon
 * image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.Shared
{
    // 記章アイコン
    public class EmblemIcon : MonoBehaviour
    {
        private RawImage _emblemIconRawImage;
        private UnitFaceIcon _equipmentUnitFaceIcon;
        private Image _favoriteIcon;

        public EmblemVO emblemVO;

        private List<System.IDisposable> _loadSubs;

        void Awake()
        {
            // A child missing by name leaves its field null; Initialize and SetMaterial skip parts
            // that are missing.
            var iconObj = this.FindDeep("Icon");
            if (iconObj != null) _emblemIconRawImage = iconObj.GetComponent<RawImage>();

            var unitFaceIconObj = this.FindDeep("UnitFaceIcon");
            if (unitFaceIconObj != null) _equipmentUnitFaceIcon = unitFaceIconObj.GetComponent<UnitFaceIcon>();

            var favoriteIconObj = this.FindDeep("FavoriteIcon");
            if (favoriteIconObj != null) _favoriteIcon = favoriteIconObj.GetComponent<Image>();
        }

        public void Initialize(EmblemVO vo, bool equipIconOn = true)
        {
            this.emblemVO = vo;

            SetEmblemIcon(emblemVO.master.asset_bundle_emblem_icon_path);

            if (_equipmentUnitFaceIcon != null)
            {
                // The tint is reset to white before the face icon is set, so any earlier grey is
                // cleared until a caller applies SetShadow again.
                _emblemIconRawImage.color = Color.white;
                // The equipping unit is found by unit_id in App.core.unitVOs; with no match, the
                // face stays hidden even when equipIconOn is true.
                var targetUnit = App.core.unitVOs.Find(x => x.id == emblemVO.unit_id);
                if (targetUnit == null)
                {
                    _equipmentUnitFaceIcon.gameObject.SetActive(false);
                }
                else if (equipIconOn == false)
                {
                    _equipmentUnitFaceIcon.gameObject.SetActive(false);
                }
                else
                {
                    _equipmentUnitFaceIcon.gameObject.SetActive(true);
                    _equipmentUnitFaceIcon.Initialize(targetUnit);
                }
            }

            if (_favoriteIcon != null) { _favoriteIcon.gameObject.SetActive(vo.favorited); }
        }

        public void Initialize(EmblemMasterVO emblemMasterVO)
        {
            // The master overload leaves emblemVO and the favorite badge untouched and always
            // hides the face.
            SetEmblemIcon(emblemMasterVO.asset_bundle_emblem_icon_path);

            if (_equipmentUnitFaceIcon != null)
            {
                _equipmentUnitFaceIcon.gameObject.SetActive(false);
            }
        }

        //記章アイコンをセット
        public void SetEmblemIcon(string emblemIconPath)
        {
            // Disposes any earlier request before a new one is made.
            DisposeLoadSubscription();
            if (_emblemIconRawImage != null)
            {
                var targetPaths = new List<string>();
                targetPaths.Add(emblemIconPath);

                // The image is hidden until the new texture arrives.
                _emblemIconRawImage.enabled = false;
                _loadSubs = SceneLoader.Instance.LoadAssetBundlesAsync(targetPaths,
                    (assets) =>
                    {
                        // A destroyed Unity object compares equal to null here, so a load that
                        // finishes after destruction does not touch the image.
                        if(this != null)
                        {
                            _emblemIconRawImage.enabled = true;
                            _emblemIconRawImage.texture = assets[emblemIconPath] as Texture2D;
                        }
                        // Runs even when the object is gone, so the finished subscriptions are
                        // released.
                        DisposeLoadSubscription();
                    }
                );
            }
        }

        private void DisposeLoadSubscription()
        {
            if (_loadSubs != null)
            {
                foreach (var sub in _loadSubs)
                {
                    if (sub != null)
                    {
                        sub.Dispose();
                    }
                }
                _loadSubs.Clear();
                _loadSubs = null;
            }
        }

        // 記章アイコンを灰色で表示するかどうか
        public void SetShadow(bool isActive)
        {
            if (isActive)
            {
                // Grey marks an emblem that cannot be used in the current list mode; white
                // restores it.
                _emblemIconRawImage.color = Color.gray;
            }
            else
            {
                _emblemIconRawImage.color = Color.white;
            }
        }

        public void SetMaterial(Material material)
        {
            if (_emblemIconRawImage != null)
            {
                _emblemIconRawImage.material = material;
            }
        }
    }
}
