using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    /// <summary>
    /// A chest won in the tower, waiting on the map to be opened; a new one pops in with a mark.
    /// </summary>
    public class ChestItem : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private GameObject _newMarkGO;

        private TowerChestVO _towerChestVO;

        private Action<TowerChestVO> _onOpen;

        private GoTween _popTween;

        public void Initialize(TowerChestVO towerChestVO, Action<TowerChestVO> onOpen, bool isNew = false)
        {
            _towerChestVO = towerChestVO;
            _onOpen = onOpen;
            _newMarkGO.SetActive(isNew);
            _button.interactable = true;

            if (isNew)
            {
                _popTween = transform.scaleFrom(0.3f, Vector3.zero, true);
                _popTween.setOnCompleteHandler(t => Dispose());
                _popTween.play();
            }
        }

        /// <summary>
        /// A chest opens once and leaves the map; the map hides its chest group once none is
        /// left.
        /// </summary>
        public void OnClick()
        {
            _button.interactable = false;
            _onOpen(_towerChestVO);
            Dispose();
            Destroy(gameObject);
        }

        public void Dispose()
        {
            if (_popTween != null)
            {
                _popTween.destroy();
                _popTween = null;
            }
        }
    }
}
