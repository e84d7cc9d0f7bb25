/*
 * Builds one reward tile per item from a prefab inside the content area, and closes on the close
 * button or a tap on the modal backdrop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Shows what an opened chest held, one tile per item with its count.
    /// </summary>
    public class ChestResultWindow : WindowBase
    {
        [SerializeField]
        private GameObject _rewardImagePrefab;

        [SerializeField]
        private Transform _content;

        public override Action onClickModal
        {
            // Tapping the backdrop closes the window the same way as the close button.
            get { return OnClickCloseButton; }
        }

        public void Initialize(List<ItemVO> itemVOs)
        {
            foreach (var itemVO in itemVOs)
            {
                GameObject rewardImageGO = Instantiate(_rewardImagePrefab);
                // Each copy is activated, so the prefab can stay inactive as a template.
                rewardImageGO.SetActive(true);
                rewardImageGO.GetComponent<RewardImage>().Initialize(itemVO.master);
                rewardImageGO.transform.FindDeep("NumText").GetComponent<Text>().text = itemVO.num.ToString();
                // Passing false keeps the prefab's local layout instead of its world position.
                rewardImageGO.transform.SetParent(_content, false);
            }
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
