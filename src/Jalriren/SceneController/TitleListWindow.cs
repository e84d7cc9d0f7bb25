/*
 * Shows the player's title collection. Initialize indexes the player's titles by code, builds the
 * filtered list and shows how many are owned out of the total. UpdateTitleList filters every title
 * master by the shared TitleFilter status and kind settings, then CreateTitleList rebuilds one
 * list item per match. Selecting an item, either by a click callback or as the first entry, fills
 * the detail panel, moves a single shared selection frame and refreshes a pooled set of condition
 * rows. The decide button equips or removes the selected title through the title proxy. When the
 * filter window reports back, UpdateTitleList runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Jalriren.SceneController
{
    public class TitleListWindow :ScreenBase
    {
        [SerializeField] private GameObject _titleListitemPrefab;
        [SerializeField] private Transform _titleListItemParent;

        [SerializeField] private GameObject _titleConditionPrefab;
        [SerializeField] private Transform _titleConditionParent; 

        [SerializeField] private Text _titleNameText;
        [SerializeField] private Text _effect;
        [SerializeField] private Text _haveTitleNum;
        [SerializeField] private Button _decivedButton;

        [SerializeField] private Transform _selectedFrameTransform;
        [SerializeField] private GameObject _filterSelectWindow;

        /// <summary>
        /// Title masters that pass the current filter, in master order; index 0 is selected after
        /// each rebuild.
        /// </summary>
        private List<TitleMasterVO> _filterTitleVO = new List<TitleMasterVO>();

        private List<TitleListItem> _titleList = new List<TitleListItem>();

        /// <summary>
        /// Pool of condition rows reused across selections. It only grows; rows beyond the current
        /// title's conditions stay hidden.
        /// </summary>
        private List<Scenes.Shared.ConditionListItem> _conditionList = new List<Scenes.Shared.ConditionListItem>();

        /// <summary>
        /// Code of the title shown in the detail panel; the decide button acts on it.
        /// </summary>
        private int _selectedtitleCode;

        /// <summary>
        /// Player's titles keyed by title code. A missing key and a status of 0 both count as not
        /// owned.
        /// </summary>
        private Dictionary<int, TitleVO> _titles = new Dictionary<int, TitleVO>();

        public void Initialize(List<TitleVO> titles)
        {
            SceneLoader.Instance.mainOverlay.HideContentButton();

            // ToDictionary throws ArgumentException if two titles share a title_code.
            _titles = titles.ToDictionary(a => a.title_code);

            UpdateTitleList();

            var titleNum = 0;
            // Only entries with a nonzero status count as owned, while the total is the number of
            // title masters, so 12 owned out of 40 masters reads 12/40.
            foreach (var title in _titles)
            {
                if(title.Value.status != 0)
                {
                    titleNum++;
                }
            }
            _haveTitleNum.text = "獲得称号数 " + titleNum + "/" + MasterVO.Instance.TitleMasterVOs.Count;
        }

        private void UpdateTitleList()
        {
            if (_filterTitleVO.Count > 0)
            {
                _filterTitleVO.Clear();
                // The selection frame is parented to a list item. Moving it onto the window first
                // keeps it from being destroyed along with the items in CreateTitleList.
                SetSelectedFrame(transform);
            }

            foreach (var title in MasterVO.Instance.TitleMasterVOs)
            {
                //称号のステータスでフィルターしたらはじく
                if (TitleFilter.Instance.titleStatus != 1)
                {
                    // With titleStatus 0, only owned titles are kept, and titles with no player
                    // entry are skipped too. With 2, only unowned ones are kept. With 1, this
                    // status check is skipped.
                    if (_titles.ContainsKey(title.code))
                    {
                        TitleVO playerTitle = _titles[title.code];

                        if (playerTitle.status == 0 && TitleFilter.Instance.titleStatus == 0)
                        {
                            continue;
                        }
                        if (playerTitle.status != 0 && TitleFilter.Instance.titleStatus == 2)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (TitleFilter.Instance.titleStatus == 0)
                        {
                            continue;
                        }
                    }
                }

                //称号を分類でフィルターしたらはじく
                if (TitleFilter.Instance.removeTitleKinds[1] && title.is_event)
                {
                    // removeTitleKinds[1] hides event titles, and [0] hides non-event titles that
                    // have no shikihime.
                    continue;
                }

                if (TitleFilter.Instance.removeTitleKinds[0] && title.shikihime_code == 0 && !title.is_event)
                {
                    continue;
                }
                if (title.shikihime_code != 0)
                {
                    // The job master key is shikihime_code * 10 + 1 and the flag index is kind +
                    // 1. For example, code 12 reads key 121, and a kind of 2 checks
                    // removeTitleKinds[3].
                    int jobKind = MasterVO.Instance.JobMasterDic[title.shikihime_code * 10 + 1].kind;
                    if (TitleFilter.Instance.removeTitleKinds[jobKind + 1])
                    {
                        continue;
                    }
                }
                
                _filterTitleVO.Add(title);
            }
            //最初の称号を設定
            if(_filterTitleVO.Count > 0)
            {
                // Details are filled before the items exist; CreateTitleList then places the frame
                // on the first item.
                SetTitleDetails(_filterTitleVO[0]);
            }
            else
            {
                // When nothing matches, the frame is hidden and the panel keeps the previously
                // shown title.
                _selectedFrameTransform.gameObject.SetActive(false);
            }
            CreateTitleList();
        }

        private void CreateTitleList()
        {
            if (_titleList.Count > 0)
            {
                _titleList.Clear();
                _titleListItemParent.DestroyAllChild();
            }

            foreach (var title in _filterTitleVO)
            {
                var titleListItem = Instantiate(_titleListitemPrefab, _titleListItemParent).GetComponent<TitleListItem>();
                // A title counts as owned only when a player entry exists with a nonzero status;
                // each item gets SelectCallback for clicks.
                var hasTitle = _titles.ContainsKey(title.code) && _titles[title.code].status != 0;

                titleListItem.Initialize(title, hasTitle,SelectCallback);

                if (_titleList.Count == 0)
                {
                    SetSelectedFrame(titleListItem.transform);
                }
                _titleList.Add(titleListItem);
            }
        }

        private void SelectCallback(TitleMasterVO title,Transform titleTransform)
        {
            // Called by a list item with its master and its transform, so the frame can move onto
            // that item.
            SetTitleDetails(title);
            SetSelectedFrame(titleTransform);
        }

        private void SetTitleDetails(TitleMasterVO title)
        {
            // A null title disables the decide button and leaves the panel unchanged.
            if(title == null)
            {
                _decivedButton.interactable = false;
                return;
            }
            _selectedtitleCode = title.code;
            _titleNameText.text = title.name;
            _effect.text = "なし";

            CreateConditionListItems(title);

            // The button starts disabled with the set label. It is enabled only for an owned
            // title, and for the equipped title the label switches to remove, matching the branch
            // in OnClickDecideButton.
            _decivedButton.interactable = false;
            _decivedButton.FindDeep("Text").GetComponent<Text>().text = "設定する";

            if (_titles.ContainsKey(title.code))
            {
                _decivedButton.interactable = _titles[title.code].status != 0;

                if(title.code == App.core.playerVO.setting_title_code)
                {
                    _decivedButton.FindDeep("Text").GetComponent<Text>().text = "解除する";
                }

            }
        }

        private void CreateConditionListItems(TitleMasterVO title)
        {
            // Every pooled row is hidden first so rows past this title's condition count stay
            // hidden. With 5 pooled rows and 3 conditions, the first 3 are reused and the last 2
            // stay hidden.
            foreach (var condition in _conditionList)
            {
                condition.gameObject.SetActiveEx(false);
            }

            var conditionNum  = 0;

            foreach (var condition in title.conditions)
            {
                bool isAchievement = false;
                if (_titles.ContainsKey(title.code))
                {
                    // Achievement comes from the player's condition whose title_condition_code
                    // equals the master condition's code; with no player entry it stays false.
                    var titleCondition = _titles[title.code].conditions.FirstOrDefault(a => a.title_condition_code == condition.code);
                    isAchievement = titleCondition.isAchievement();
                }

                // The pool has no row at this index yet, so a new row is instantiated and added.
                if (_conditionList.Count < conditionNum+1)
                {
                    var conditionListItem = Instantiate(_titleConditionPrefab, _titleConditionParent).GetComponent<Scenes.Shared.ConditionListItem>();
                    conditionListItem.Initialize(condition.description, isAchievement);
                    _conditionList.Add(conditionListItem);
                }
                else
                {
                    if(!_conditionList[conditionNum].gameObject.activeSelf)
                    {
                        _conditionList[conditionNum].gameObject.SetActive(true);
                    }
                    _conditionList[conditionNum].Initialize(condition.description, isAchievement);
                }
                conditionNum++;
            }
        }

        //選択枠を設定
        private void SetSelectedFrame(Transform transform)
        {
            // With worldPositionStays false, the frame keeps its local layout values, and a zero
            // anchoredPosition puts it at the new parent's anchor point.
            _selectedFrameTransform.SetParent(transform, false);
            _selectedFrameTransform.GetRectTransform().anchoredPosition = Vector3.zero;
            _selectedFrameTransform.gameObject.SetActive(true);
        }

        //称号決定ボタン
        public void OnClickDecideButton()
        {
            // If the selected title is the equipped one, it is removed; otherwise it is equipped.
            // Either callback opens a modal whose close button closes all screens.
            if (App.core.playerVO.setting_title_code == _selectedtitleCode)
            {

                App.proxy.titleProxy.RemoveTitle(() =>
                {
                    var confirmWindow = ConfirmWindow.Build("確認", "称号をはずしました", OnClickClose, "閉じる");
                    WindowManager.OpenWithModal(confirmWindow);
                });

            }
            else
            {
                App.proxy.titleProxy.SetTitle(_selectedtitleCode, () =>
                {
                    var confirmWindow = ConfirmWindow.Build("確認", "称号を変更しました", OnClickClose, "閉じる");
                    WindowManager.OpenWithModal(confirmWindow);
                });
            }
        }

        //フィルターボタン
        public void OnClickFilterButon()
        {
            var window = Instantiate(_filterSelectWindow).GetComponent<TitleFilterWindow>();
            window.Initialize(() =>
            {
                // The filter window calls this after the shared TitleFilter settings change, so
                // the list is rebuilt from them.
                UpdateTitleList();
            });
            WindowManager.OpenWithModal(window);
        }

        //閉じるボタン
        public void OnClickClose()
        {
            ScreenManager.CloseAllScreen();
        }

        public override void Close()
        {
            // Restores the overlay: switches back to the profile view and shows the content button
            // that Initialize hid.
            SceneLoader.Instance.mainOverlay.OnClickProfileButton();
            SceneLoader.Instance.mainOverlay.ShowContentButton(true);
            base.Close();
        }

        protected override void Dispose()
        {
            foreach (var title in _titleList)
            {
                Destroy(title.gameObject);
            }
            // Both lists are nulled after their objects are destroyed, so UpdateTitleList and
            // CreateTitleList must not run after Dispose.
            _titleList = null;

            foreach(var condition in _conditionList)
            {
                Destroy(condition.gameObject);
            }
            _conditionList = null;
            
            base.Dispose();
        }
    }
}
