/*
 * Sub-story banner that loads its image asynchronously from the asset bundle path and, on click,
 * passes its sub-story and its own transform to the callback given at Initialize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.SubStory
{

	public class SubStoryListItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage _bannerImage;
        [SerializeField]
        private GameObject _newBadge;

        Action<SubStoryMasterVO, Transform> _callBack;
        SubStoryMasterVO _subStoryMasterVO;

        public void Initialize(SubStoryMasterVO subStory, Action<SubStoryMasterVO, Transform> callback)
        {
            _callBack = callback;
            _subStoryMasterVO = subStory;

			// The badge is only ever switched on here, so non-new entries keep the prefab's
			// initial badge state.
			if (subStory.is_new)
			{
				_newBadge.SetActive(true);
			}
			
		    SceneLoader.Instance.LoadAssetBundleAsync(subStory.banner_image_path, (UnityEngine.Object asset) =>
            {
                _bannerImage.texture = (Texture2D)asset;
            });
        }

        public void OnClickBanner()
        {
            // Initialize must have run first, or _callBack is null.
            _callBack(_subStoryMasterVO, gameObject.transform);
           
        }
    }
}
