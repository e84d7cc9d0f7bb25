/*
 * Sets a unit's job and attribute icons from either a unit record or a job master record. Awake
 * caches the two RawImage children found by name, so SetData has to run after Awake. Each private
 * setter maps an integer kind onto a texture from the shared UI asset set reached through
 * SceneLoader.
 */
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class JobAttrIcon : MonoBehaviour
    {
        private RawImage _jobImage;
        private RawImage _attrImage;

        void Awake()
        {
            // The lookup runs once, and later SetData calls reuse the cached images.
            _jobImage = this.transform.FindDeep("JobIcon").GetComponent<RawImage>();
            _attrImage = this.transform.FindDeep("AttrIcon").GetComponent<RawImage>();
        }

        public void SetData(UnitVO unitVO)
        {
            SetJobImage(unitVO.job_kind);
            SetAttrImage(unitVO.attribute_kind);
        }

        /// <summary>
        /// The job master record supplies its job as kind, while the unit record above uses
        /// job_kind.
        /// </summary>
        public void SetData(JobMasterVO jobMasterVO)
        {
            SetJobImage(jobMasterVO.kind);
            SetAttrImage(jobMasterVO.attribute_kind);
        }

        private void SetJobImage(int jobKind)
        {
            // A null image makes the call do nothing instead of throwing.
            if (_jobImage == null) return;
            // Job kinds are compared with the EmblemMasterVO.ROLES values cast to int.
            switch (jobKind)
            {
                case (int)EmblemMasterVO.ROLES.SWORD:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconSword;
                    break;
                case (int)EmblemMasterVO.ROLES.SPEAR:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconSpear;
                    break;
                case (int)EmblemMasterVO.ROLES.AXE:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconAxe;
                    break;
                case (int)EmblemMasterVO.ROLES.BOW:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconBow;
                    break;
                case (int)EmblemMasterVO.ROLES.MAGIC:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconMagic;
                    break;
                case (int)EmblemMasterVO.ROLES.HEAL:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconHeal;
                    break;
                // Any unlisted job kind shows the sword icon, so the image is never left with its
                // previous texture.
                default:
                    _jobImage.texture = SceneLoader.Instance.uiAssets.iconSword;
                    break;
            }
        }

        private void SetAttrImage(int attr)
        {
            if (_attrImage == null) return;
            // Attribute kinds are compared with the EScGearUnitAttribute values cast to int.
            switch (attr)
            {
                case (int)EScGearUnitAttribute.Fire:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconFire;
                    break;
                case (int)EScGearUnitAttribute.Water:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconWater;
                    break;
                case (int)EScGearUnitAttribute.Wind:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconWind;
                    break;
                case (int)EScGearUnitAttribute.Light:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconLight;
                    break;
                case (int)EScGearUnitAttribute.Dark:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconDark;
                    break;
                // Any other attribute value, including ones outside the five listed, shows
                // iconNon.
                default:
                    _attrImage.texture = SceneLoader.Instance.uiAssets.iconNon;
                    break;
            }
        }
    }
}
