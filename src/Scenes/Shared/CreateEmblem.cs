/*
 * Spawns one emblem icon from the prefab under the parent transform, at this object's position,
 * and then destroys its own GameObject, so each instance serves a single creation. The two
 * overloads differ only in how the new icon is initialized.
 */
using UnityEngine;
using Jalriren.VO;

namespace Scenes.Shared
{
    // 記章prefabを生成するクラス
    public class CreateEmblem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _emblemPrefab;

        // 生成する親のTransform
        [SerializeField]
        private Transform _parentTransform;

        public EmblemIcon CreateEmblemItem(EmblemVO emblemVO = null)
        {
            // The icon is placed at this object's world position under _parentTransform, so this
            // object marks where the icon appears.
            GameObject emblemGO = Instantiate(_emblemPrefab, transform.position, Quaternion.identity, _parentTransform);

            emblemGO.SetActive(true);

            if (emblemVO != null)
            {
                // equipIconOn is false, so no equipped-unit face is shown.
                emblemGO.GetComponent<EmblemIcon>().Initialize(emblemVO, false);
            }
            // Unity carries out Destroy at the end of the frame, so the return below still runs;
            // it reads the new icon, not this object.
            Destroy(this.gameObject);

            return emblemGO.GetComponent<EmblemIcon>();
        }

        public EmblemIcon CreateEmblemItem(EmblemMasterVO emblemMasterVO)
        {
            GameObject emblemGO = Instantiate(_emblemPrefab, transform.position, Quaternion.identity, _parentTransform);

            emblemGO.SetActive(true);

            if (emblemMasterVO != null)
            {
                emblemGO.GetComponent<EmblemIcon>().Initialize(emblemMasterVO);
            }

            Destroy(this.gameObject);

            return emblemGO.GetComponent<EmblemIcon>();
        }
    }
}
