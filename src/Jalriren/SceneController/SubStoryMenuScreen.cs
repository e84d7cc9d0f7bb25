/*
 * Sub-story menu. It lists every sub-story master as a banner ordered by position and shows the
 * selected one's title, prologue and condition rows. The go button is enabled only when all of
 * that sub-story's conditions are achieved. Banners report clicks through SelectCallback, which
 * refreshes the details and moves the single selection frame under the clicked banner. Condition
 * rows are pooled across selections, and the home button is hidden while open and shown again on
 * return or when leaving for the map.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.SubStory;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using UniLinq;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
    public class SubStoryMenuScreen : ScreenBase {

		[SerializeField]
        private GameObject _subStoryBannerPrefab;
        [SerializeField]
        private Transform _subStoryBannerParent;
        [SerializeField]
        private GameObject _subStoryConditionPrefab;
        [SerializeField]
        private Transform _subStoryConditionParent;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _prologue;
        [SerializeField]
        private Button _goRegionButton;
        [SerializeField]
        private Transform _selectedFrameTransform;

        private List<SubStoryMasterVO> _sortedSubStoryMasterVOs;
        private List<SubStoryListItem> _subStoryList;
        private List<ConditionListItem> _conditionList;
        private int _selectedSubStoryCode;

        /// <summary>
        /// Holds what DispHomeButton(false) returned, so the button is shown again only in that
        /// case.
        /// </summary>
        private bool _homeButtonBehind = false;

        private void Awake()
        {
            onBeforeOpen = () => {
                _homeButtonBehind = SceneLoader.Instance.mainOverlay.DispHomeButton(false);
            };
            onBeforeReturn = () => {
                if (_homeButtonBehind)
                {
                    SceneLoader.Instance.mainOverlay.DispHomeButton(true);
                }
            };
        }


        /// <summary>
        /// Must run before any selection, since it creates the lists used by SelectCallback and
        /// Dispose. The first sub-story is shown by default; with none, the go button is disabled
        /// and the frame is not activated.
        /// </summary>
        public void Initialize()
        {
            _sortedSubStoryMasterVOs = MasterVO.Instance.SubStoryMasterVOs.OrderBy(a => a.position).ToList();
            _conditionList = new List<ConditionListItem>();
            _subStoryList = new List<SubStoryListItem>();
            CreateSubStoryList();
            SetStoryDetails(_sortedSubStoryMasterVOs.FirstOrDefault());
            
            if (_subStoryList.FirstOrDefault() != null)
            {
                _selectedFrameTransform.gameObject.SetActive(true);
                SetSelectedFrame(_subStoryList.FirstOrDefault().gameObject.transform);
            }
       }

       private void CreateSubStoryList()
       {          
            foreach (SubStoryMasterVO subStory in _sortedSubStoryMasterVOs)
            {
                SubStoryListItem subStoryListItem = Instantiate(_subStoryBannerPrefab, _subStoryBannerParent)
                                                        .GetComponent<SubStoryListItem>();
                subStoryListItem.Initialize(subStory, SelectCallback);

                _subStoryList.Add(subStoryListItem);
            }
            
        }

        private void SelectCallback(SubStoryMasterVO subStory, Transform transform)
        {
            SetStoryDetails(subStory);
            SetSelectedFrame(transform);
        }

        private void SetStoryDetails(SubStoryMasterVO subStory)
        {
            if (subStory == null)
            {
                _goRegionButton.interactable = false;
                return;
            }

            _selectedSubStoryCode = subStory.code;

            _title.text = subStory.name;
            _prologue.text = subStory.prologue;

            CreateConditionListItems(subStory);

            _goRegionButton.interactable = subStory.ConditionAllAchieved();
        }

        /// <summary>
        /// Hides every pooled row, then reuses rows by index or instantiates new ones; with 5
        /// pooled rows and 3 conditions, rows 0-2 are reinitialized and shown while rows 3-4 stay
        /// hidden.
        /// </summary>
        private void CreateConditionListItems(SubStoryMasterVO subStory)
        {
			foreach (var item in _conditionList)
			{
				item.gameObject.SetActiveEx(false);
			}

			int index = 0;
			foreach (var item in subStory.conditions)
			{		
				if (_conditionList.Count < index+1)
				{
					ConditionListItem conditionListItem = 
						Instantiate(_subStoryConditionPrefab, _subStoryConditionParent).GetComponent<ConditionListItem>();
					conditionListItem.Initialize(item.title, item.IsAchieved());

					_conditionList.Add(conditionListItem);
				}
				else
				{
					if (!_conditionList[index].gameObject.activeSelf)
					{
						_conditionList[index].gameObject.SetActive(true);
					}

					_conditionList[index].Initialize(item.title, item.IsAchieved());
				}

				index++;
			}
               
        }

         private void SetSelectedFrame(Transform transform)
        {
           // Reparents the one frame object under the banner and zeroes its offset, so it follows
           // that banner in the layout.
           _selectedFrameTransform.SetParent(transform, false);
           _selectedFrameTransform.GetRectTransform().anchoredPosition = Vector3.zero;
        }

        public void OnClickGoRegionButton()
        {
            if (_homeButtonBehind)
            {
                SceneLoader.Instance.mainOverlay.DispHomeButton(true);
            }

            // Forces a reload only when the chosen sub-story differs from the active one; after
            // quitting the map the code is -1, so it is forced then too.
            var force = Core.App.core.currentSubStoryCode != _selectedSubStoryCode;

            SubStoryMapSceneController.Load(_selectedSubStoryCode, force: force);

        }


        /// <summary>
        /// Destroys the banners and the pooled rows and nulls both lists before base cleanup.
        /// </summary>
        protected override void Dispose()
        {
            foreach(var item in _subStoryList) {
                Destroy(item.gameObject);
            }
            _subStoryList = null;

			foreach (var item in _conditionList) {
				Destroy(item.gameObject);
			}
			_conditionList = null;

            base.Dispose();
        }

   }
}
