/*
 * Spawns one key ring icon from a prefab at this object's position under the configured parent,
 * fills it from a player or master value object when one is given, and then destroys this spawner,
 * so each spawner is meant to yield a single icon.
 */
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Shared
{
    public class CreateKeyRing : MonoBehaviour
    {
        [SerializeField]
        private GameObject _keyRingPrefab;
        [SerializeField]
        private Transform _parentTransform;

        public KeyRingIcon CreateKeyRingItem(KeyRingVO keyRingVO = null)
        {
            GameObject go = GameObject.Instantiate(_keyRingPrefab, transform.position, Quaternion.identity, _parentTransform);
            go.SetActive(true);

            if (keyRingVO != null)
            {
                go.GetComponent<KeyRingIcon>().Initialize(keyRingVO, false);
            }

            // Unity defers Destroy to the end of the frame, so the new icon is still fetched and
            // returned below.
            Destroy(gameObject);

            return go.GetComponent<KeyRingIcon>();
        }

        public KeyRingIcon CreateKeyRingItem(KeyRingMasterVO keyRingMasterVO)
        {
            GameObject go = GameObject.Instantiate(_keyRingPrefab, transform.position, Quaternion.identity, _parentTransform);
            go.SetActive(true);

            if (keyRingMasterVO != null)
            {
                go.GetComponent<KeyRingIcon>().Initialize(keyRingMasterVO);
            }

            Destroy(gameObject);

            return go.GetComponent<KeyRingIcon>();
        }
    }
}
