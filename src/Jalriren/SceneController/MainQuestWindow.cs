/*
 * Shows the quest list window. Initialize loads the guide NPC and its voice, sorts every quest by
 * master position and renders category 0; the category and sub-tab buttons then filter that sorted
 * list into the scroll view. Claiming one quest, or all quests in the shown category, goes through
 * the quest proxy. ResetQuest then reloads the list and reopens the category that was shown, and a
 * reward window opens whose callback plays the rank-up effect when the server reported one.
 * _sortedQuestMasterVO, _viewCategory and _shikihimeCategory are the shared state that the list
 * and badges are rebuilt from, and status 2 counts as ready to claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;

using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;

namespace Jalriren.SceneController
{
    public class MainQuestWindow : WindowBase
    {
        [SerializeField]
        GameObject _content;

        [SerializeField]
        CutInOut _faceSceneCutInOut;

        [SerializeField]
        GameObject _allReceiveButtonGO;

        [SerializeField]
        QuestListScrollView _questListScrollView;

        /// <summary>
        /// The category now shown. UpdateQuestListItem sets it, and OnClickCategoryButton compares
        /// against it to ignore repeat clicks. It starts at 0, the daily category.
        /// </summary>
        int _viewCategory;
        /// <summary>
        /// Every loaded quest in master position order. The per-category lists and the badge counts
        /// are all filtered from it.
        /// </summary>
        List<QuestVO> _sortedQuestMasterVO;
        NpcMasterVO _pickedNpc;

        [SerializeField]
        Sprite _buttonImage;
        [SerializeField]
        Sprite _selectedButtonImage;
        [SerializeField]
        QuestCategoryButton _dailyButton;
        [SerializeField]
        QuestCategoryButton _weeklyButton;
        [SerializeField]
        QuestCategoryButton _totalButton;
        [SerializeField]
        QuestCategoryButton _eventButton;
        [SerializeField]
        QuestCategoryButton _shikihimeButton;

        [SerializeField]
        GameObject _questRewardWindowPrefab;
        [SerializeField]
        GameObject _questRewardsWindowPrefab;

        /// <summary>
        /// Set only once the NPC prefab load callback has run; until then the rank-up effect
        /// receives null for it.
        /// </summary>
        GameObject _npcObject;
        [SerializeField]
        RankUpEffectManager _rankUpEffectManager;

        [SerializeField]
        GameObject _shikihimeTabGO;
        [SerializeField]
        List<ShadingButton> _shikihimeCategoryButtonList;
        /// <summary>
        /// Selected sub-tab of category 4, compared with a job's kind. The button at list index i
        /// stands for value i + 1. It starts at 0, so the first switch to sub-tab 1 is not skipped
        /// as a repeat.
        /// </summary>
        int _shikihimeCategory;

        /// <summary>
        /// Closing through the modal background runs the same close animation as the close button.
        /// </summary>
        public override System.Action onClickModal
        {
            get
            {
                return () =>
                {
                    AnimationClose(_faceSceneCutInOut);
                };
            }
        }

        public void Initialize(List<QuestVO> questVOs)
        {
            // The guide NPC is the master entry under key 2. Its code is also the voice position
            // used in OnCompleteAllCallBack.
            _pickedNpc = App.core.npcMasterDic[2];

            VoiceMasterVO.LoadVoiceAndNpcGameObject(12, 1, _pickedNpc.code, 1, (voice, npcPrefab) =>
            {
                SoundManager.Instance.PlayVoice(voice.voice_path);
                var npc = Instantiate(npcPrefab);
                _npcObject = npc;
                npc.transform.SetParent(_faceSceneCutInOut.transform, false);
                // Raycasts are disabled so the NPC image does not catch pointer clicks meant for
                // the window.
                npc.GetComponentInChildren<Image>().raycastTarget = false;
                _faceSceneCutInOut.StartFadeIn(0.4f, new Vector2(-480, -460), false);
            });

            // The event tab is disabled when no loaded quest has category 3, the EVENT_REWARD
            // value.
            if (questVOs.Find(a => a.master.category == 3) == null)
            {
                _eventButton.SetInteractive(false);
            }

            InitSortedQuestVOList(questVOs, 0);
        }

        void InitSortedQuestVOList(List<QuestVO> questVOs, int category)
        {
            // OrderBy is stable, so quests with equal positions keep their load order.
            _sortedQuestMasterVO = questVOs.OrderBy(x => x.master.position).ToList();

            // Renders category 0 and sets _viewCategory to 0. ResetQuest then calls
            // OnClickCategoryButton, whose early return fires only when the reopened category is
            // 0, which is already on screen.
            UpdateQuestListItem(0);

            // Badges are recomputed from the freshly sorted list after every load.
            SetBadges();
        }

        // カテゴリーに対応する内容にリストを更新する
        public void UpdateQuestListItem(int category)
        {
            // OrderByDescending on a bool puts true first and is stable, so claimable quests come
            // first and each group stays in position order. For example, positions 1, 2, 3 with
            // only 3 claimable give 3, 1, 2.
            List<QuestVO> sortedQuestMasterVO = _sortedQuestMasterVO.Where(v => v.master.category == category).OrderByDescending(x => x.status == 2).ToList();
            
            _viewCategory = category;
            List<QuestListItemVO> questListItemVOs = new List<QuestListItemVO>();
            foreach (QuestVO questVO in sortedQuestMasterVO)
            {
                // In category 4, the shikihime code maps to job key code * 10 + 1, e.g. 25 gives
                // 251. A quest is dropped only when that job exists and its kind differs from the
                // selected sub-tab, so quests without a job entry always show.
                if (_viewCategory == (int)Menu.SHIKIHIME_REWARD
                    && MasterVO.Instance.JobMasterDic.ContainsKey(questVO.master.shikihime_code * 10 + 1)
                    && MasterVO.Instance.JobMasterDic[questVO.master.shikihime_code * 10 + 1].kind != _shikihimeCategory)
                {
                    continue;
                }

                QuestListItemVO questListItemVO = new QuestListItemVO();
                questListItemVO.questVO = questVO;
                // Each row's complete button calls back into OnClickCompleteButton with its
                // MainQuestItem.
                questListItemVO.addAction = OnClickCompleteButton;
                questListItemVOs.Add(questListItemVO);
            }
            _questListScrollView.Init(questListItemVOs, true);

            // Counts claimable quests across the whole category, before the sub-tab filter applied
            // above.
            _allReceiveButtonGO.SetActive(sortedQuestMasterVO.Count(vo => vo.status == 2) > 0);
        }

        /// <summary>
        /// Returns the item's reward count only when its reward kind equals itemKind, otherwise 0.
        /// </summary>
        int GetRewardItemValue(MainQuestItem item, int itemKind)
        {
            if (item.GetRewardItemKind() == itemKind)
            {
                return item.GetRewardItemNum();
            }
            return 0;
        }

        public void OnClickCategoryButton(int category)
        {
            if (_viewCategory == category)
            {
                return;
            }

            // The scroll content is reset to the top so the new list starts at its first row.
            Vector2 pos = _content.GetComponent<RectTransform>().anchoredPosition;
            pos.y = 0f;
            _content.GetComponent<RectTransform>().anchoredPosition = pos;

            // _viewCategory is set before the switch because OnClickShikihiemCategoryButton
            // re-renders using _viewCategory.
            _viewCategory = category;
            // Every tab is reset to the normal sprite and the sub-tab row is hidden; the switch
            // then highlights only the chosen tab, and a value outside the enum highlights none.
            _dailyButton.SetButtonImage(_buttonImage);
            _weeklyButton.SetButtonImage(_buttonImage);
            _totalButton.SetButtonImage(_buttonImage);
            _eventButton.SetButtonImage(_buttonImage);
            _shikihimeButton.SetButtonImage(_buttonImage);
            _shikihimeTabGO.SetActive(false);
            switch ((Menu)category)
            {
                case Menu.DAILY_REWARD:
                    _dailyButton.SetButtonImage(_selectedButtonImage);
                    break;
                case Menu.WEEKLY_REWARD:
                    _weeklyButton.SetButtonImage(_selectedButtonImage);
                    break;
                case Menu.TOTAL_REWARD:
                    _totalButton.SetButtonImage(_selectedButtonImage);
                    break;
                case Menu.EVENT_REWARD:
                    _eventButton.SetButtonImage(_selectedButtonImage);
                    break;
                case Menu.SHIKIHIME_REWARD:
                    _shikihimeButton.SetButtonImage(_selectedButtonImage);
                    _shikihimeTabGO.SetActive(true);
                    // Opening category 4 selects sub-tab 1. If sub-tab 1 was already selected,
                    // that call returns early and the UpdateQuestListItem below still renders the
                    // list.
                    OnClickShikihiemCategoryButton(1);
                    break;
            }
            UpdateQuestListItem(category);
        }

        public void OnClickShikihiemCategoryButton(int category)
        {
            if (_shikihimeCategory == category)
            {
                return;
            }

            Vector2 pos = _content.GetComponent<RectTransform>().anchoredPosition;
            pos.y = 0f;
            _content.GetComponent<RectTransform>().anchoredPosition = pos;

            _shikihimeCategory = category;

            for (int i = 0; i < _shikihimeCategoryButtonList.Count; i++)
            {
                ShadingButton obj = _shikihimeCategoryButtonList[i];
                // Only images under the button's first child are tinted.
                Image[] imageArray = obj.transform.GetChild(0).GetComponentsInChildren<Image>();
                foreach (Image image in imageArray)
                {
                    // 赤丸は灰色にしない
                    if (image.name == "Badge") continue;

                    // The button at index i is white when i + 1 equals the selected sub-tab, and
                    // gray otherwise.
                    if (i + 1 == _shikihimeCategory)
                    {
                        image.color = Color.white;
                    }
                    else
                    {
                        image.color = Color.gray;
                    }

                }
            }

            // Re-renders the current main category with the new sub-tab filter.
            UpdateQuestListItem(_viewCategory);
        }

        public void ResetQuest()
        {
            // Captured before the load, because InitSortedQuestVOList resets _viewCategory to 0.
            int category = _viewCategory;

            App.proxy.questProxy.Load((questVOs) =>
            {
                InitSortedQuestVOList(questVOs, category);
                OnClickCategoryButton(category);
            });
        }

        public void OnClickCloseButton()
        {
            AnimationClose(_faceSceneCutInOut);
        }

        void OnClickCompleteButton(MainQuestItem listItem)
        {
            // The proxy callback reports whether completing raised the rank. That flag is held
            // until the reward window's callback, which plays the rank-up effect.
            App.proxy.questProxy.Complete(listItem.questVO, (isRankUped) => {
                VoiceMasterVO.LoadVoice(13, 0, 2, (voice) =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    ResetQuest();

                    // 直接渡せない
                    int rewardItemCode = listItem.questVO.master.reward_item_code;

                    ItemMasterVO itemVO = App.core.itemMasters.First(item => item.Value.code == rewardItemCode).Value;

                    RewardWindow rewardWindow = Instantiate(_questRewardWindowPrefab).GetComponent<RewardWindow>();
                    // The reward window is built from the claimed quest's master data.
                    rewardWindow.Initialize(listItem.questVO.master, () =>
                    {
                        if (isRankUped)
                        {
                            _rankUpEffectManager.RankUp(_faceSceneCutInOut, _npcObject);
                        }
                    });
                    WindowManager.OpenWithModal(rewardWindow);
                });
            });
        }

        public void OnCompleteAllButton()
        {
            // CompleteQuestCount is true when the shown list has no rows; with nothing to claim,
            // no request is sent.
            if(_questListScrollView.CompleteQuestCount()) return;

            // Only the main category id is sent; the selected sub-tab is not passed.
            App.proxy.questProxy.CompleteAll(_viewCategory, OnCompleteAllCallBack);
        }

        void OnCompleteAllCallBack(List<QuestMasterVO> questVOs, bool isRankUped)
        {
            // Loads voice 13 with the guide NPC's code as position, whereas the single-claim path
            // passes position 2.
            int voiceId = 13;
            int masterVoicePosition = _pickedNpc.code;

            VoiceMasterVO.LoadVoice(voiceId, 0, masterVoicePosition, (voice) =>
            {
                // The list reloads even when nothing came back; the voice and the reward window
                // appear only for a non-empty result.
                ResetQuest();

                if (questVOs.Count != 0)
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    RewardsWindow rewardWindow = Instantiate(_questRewardsWindowPrefab).GetComponent<RewardsWindow>();
                    rewardWindow.Initialize(questVOs, () =>
                    {
                        if (isRankUped)
                        {
                            _rankUpEffectManager.RankUp(_faceSceneCutInOut, _npcObject);
                        }
                    });
                    WindowManager.OpenWithModal(rewardWindow);
                }
            });
        }

        void SetBadges() {
            // Each category 0 to 4 gets a badge when at least one of its quests has status 2.
            // Unlike the list, the category 4 badge ignores the sub-tab.
            int receiveCountDaily = _sortedQuestMasterVO.Where(v => v.master.category == 0 && v.status == 2).Count();
            _dailyButton.SetBadge(receiveCountDaily != 0);
            int receiveCountWeekly = _sortedQuestMasterVO.Where(v => v.master.category == 1 && v.status == 2).Count();
            _weeklyButton.SetBadge(receiveCountWeekly != 0);
            int receiveCountTotal = _sortedQuestMasterVO.Where(v => v.master.category == 2 && v.status == 2).Count();
            _totalButton.SetBadge(receiveCountTotal != 0);
            int receiveCountEvent = _sortedQuestMasterVO.Where(v => v.master.category == 3 && v.status == 2).Count();
            _eventButton.SetBadge(receiveCountEvent != 0);
            int receiveCountShikihime = _sortedQuestMasterVO.Where(v => v.master.category == 4 && v.status == 2).Count();
            _shikihimeButton.SetBadge(receiveCountShikihime != 0);
        }

        /// <summary>
        /// Runs the base cleanup, then destroys the whole window GameObject.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }

        /// <summary>
        /// The values match the master.category ids used by SetBadges and the category buttons.
        /// </summary>
        enum Menu
        {
            DAILY_REWARD = 0,
            WEEKLY_REWARD = 1,
            TOTAL_REWARD = 2,
            EVENT_REWARD = 3,
            SHIKIHIME_REWARD = 4
        }
    }
}
