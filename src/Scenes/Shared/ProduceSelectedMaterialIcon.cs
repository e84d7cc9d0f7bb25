/*
 * One material slot. A null key ring shows the install placeholder; otherwise a key ring icon is
 * created on first use, then reused and reinitialized on later calls. CreateParticle spawns an
 * effect only while that icon is visible.
 */
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.UnitMenu;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class ProduceSelectedMaterialIcon : MonoBehaviour
    {
        private KeyRingVO _keyRingVO;

        [SerializeField]
        private CreateKeyRing _createKeyRing;

        private KeyRingIcon _keyRingIcon;

        [SerializeField]
        private GameObject _install;

        [SerializeField]
        private GameObject _particlePrefab;

        private GameObject _particle;

        public void Initialize(KeyRingVO keyRingVO)
        {
            _keyRingVO = keyRingVO;

            _install.SetActive(false);

            // The old icon is hidden first so a slot that becomes empty does not keep showing it.
            if (_keyRingIcon != null)
                _keyRingIcon.gameObject.SetActive(false);

            if (keyRingVO == null)
            {
                _install.SetActive(true);
                return;
            }

            // The icon is created once and reused on later calls.
            if (_keyRingIcon == null)
            {
                _keyRingIcon = _createKeyRing.CreateKeyRingItem();
            }

            _keyRingIcon.gameObject.SetActive(true);

            _keyRingIcon.Initialize(_keyRingVO, true);
        }

        public GameObject CreateParticle()
        {
            // With no visible icon, the stored _particle is returned unchanged, which may be null
            // or an earlier instance.
            if (_keyRingIcon != null && _keyRingIcon.gameObject.activeSelf)
            {
                _particle = Instantiate(_particlePrefab);
                _particle.transform.SetParent(transform);
                _particle.GetRectTransform().anchoredPosition = Vector3.zero;
            }

            return _particle;
        }
    }
}
