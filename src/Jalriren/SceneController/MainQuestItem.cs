/*
 * Renders one quest row in a reusable table cell. UpdateContent stores the row's data and clears
 * the cached reward item, then sets the button state, title text, progress gauge, remaining-time
 * label and reward icon from that data. The reward item master is looked up by code on first use
 * and cached until the next UpdateContent. Remaining time is worked out per category from App.Now
 * toward the daily or weekly reset at hour 5 or the event's end, then shown as days, hours or
 * minutes. Clicking the complete button hands the cell to the row's addAction delegate.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.UI;


namespace Jalriren.SceneController
{
    public class MainQuestItem : TableViewCell<QuestListItemVO>
    {
        [SerializeField] Texture _dummyTexture;
        [SerializeField] Text _mainText;
        [SerializeField] Text _receiveButtonText;
        [SerializeField] Text _rewardItemNumText;
        [SerializeField] Text _remainingTimeText;
        [SerializeField] Button _mainButton;
        [SerializeField] ItemIcon _itemIcon;
        [SerializeField] GardenObjectIcon _gardenObjectIcon;
        [SerializeField] GameObject _rewardGauge;

        QuestListItemVO _questListItemVO;

        /// <summary>
        /// Hour of day at which daily and weekly quests reset; both countdowns use it.
        /// </summary>
        const int QUEST_REFLESH_HOUR = 5;
        const System.DayOfWeek QUEST_REFLESH_WEEK = System.DayOfWeek.Sunday;
        ItemMasterVO _rewardItem;

        public QuestVO questVO { get { return _questListItemVO.questVO; } }
        public ItemMasterVO rewardItem
        {
            get
            {
                // Cached for each bound row; First throws InvalidOperationException if no item
                // master has the quest's reward code.
                if (_rewardItem == null)
                {
                    var rewardItemCode = questVO.master.reward_item_code;
                    _rewardItem = App.core.itemMasters
                        .First(item => item.Value.code == rewardItemCode).Value;
                }
                return _rewardItem;
            }
        }

        public override void UpdateContent(QuestListItemVO questListItemVO)
        {
            _questListItemVO = questListItemVO;
            // Cleared because the cell is reused for other rows; without this, the previous row's
            // reward item would be shown.
            _rewardItem = null;
            //----------------------
            //貼られたcellに更新していないボタンが押せてしまうためその対処.
            if (questVO.status != 2)
            {
                // Status 2 is the completed state (see isComplete), so only completed quests can
                // be claimed.
                _mainButton.interactable = false;
            }
            else
            {
                _mainButton.interactable = true;
            }
            //----------------------
            SetMainText(questVO.master.name);

            // A master kind_amount of zero means there is no target count, so the gauge is hidden;
            // otherwise it shows the player's kind_amount against the master's.
            if (questVO.master.kind_amount == 0)
            {
                _rewardGauge.SetActive(false);
            }
            else
            {
                _rewardGauge.SetActive(true);
                //ノルマゲージの設定.
                _rewardGauge.GetComponent<RewardGauge>()
                    .SetRewardGauge(questVO.kind_amount, questVO.master.kind_amount);

            }
            SetRemainingTime(questVO);
            SetItemIcon();
        }

        /// <summary>
        /// Only the non-garden branch calls Initialize; both branches write the reward amount into
        /// the icon's NumText child, found by FindDeep.
        /// </summary>
        void SetItemIcon()
        {
            // GARDEN_OBJECT rewards use the garden object icon; every other kind uses the normal item
            // icon.
            if (rewardItem.kind == (int)ItemMasterVO.ITEM_KIND.GARDEN_OBJECT)
            {
                _itemIcon.gameObject.SetActive(false);
                _gardenObjectIcon.gameObject.SetActive(true);
                _gardenObjectIcon.SetGardenObjectIcon(rewardItem);
                _gardenObjectIcon.FindDeep("NumText").GetComponent<Text>().text = questVO.master.reward_item_amount.ToString();
            }
            else
            {
                _itemIcon.Initialize(rewardItem);
                _gardenObjectIcon.gameObject.SetActive(false);
                _itemIcon.gameObject.SetActive(true);
                _itemIcon.SetItemIcon(rewardItem);
                _itemIcon.FindDeep("NumText").GetComponent<Text>().text = questVO.master.reward_item_amount.ToString();
            }
        }

        void  SetRemainingTime(QuestVO questVO)
        {
            //category 0デイリー　1ウィークリー　2進捗クエスト　3イベントクエスト
            switch (questVO.master.category)
            {
                case 0:
                    // Daily: the target is today at 05:00, or tomorrow at 05:00 once that hour has
                    // passed. At 04:30 this gives 30 minutes; at 06:00 it gives 23 hours.
                    var reflechDateTime = new System.DateTime(App.Now.Year, App.Now.Month, App.Now.Day, QUEST_REFLESH_HOUR, 0, 0);
                    if (App.Now.Hour >= QUEST_REFLESH_HOUR)
                    {
                        reflechDateTime = reflechDateTime.AddDays(1);
                    }
                    SetRemainingTime(reflechDateTime - App.Now);
                    break;
                case 1:
                    System.DateTime weeklyReflech = new System.DateTime(App.Now.Year, App.Now.Month, App.Now.Day, QUEST_REFLESH_HOUR, 0, 0);
                    // The reset is still today only on Sunday before 05:00. Otherwise (6 − day) %
                    // 7 + 1 days are added: Saturday adds 1, Monday adds 6 and Sunday after 05:00
                    // adds 7, each landing on the next Sunday at 05:00.
                    if (!(App.Now.DayOfWeek.Equals(QUEST_REFLESH_WEEK) && App.Now.Hour < QUEST_REFLESH_HOUR))
                    {
                        var addDayNum = ((int)System.DayOfWeek.Saturday - (int)App.Now.DayOfWeek) % 7 + 1;
                        weeklyReflech = weeklyReflech.AddDays(addDayNum);
                    }
                    SetRemainingTime(weeklyReflech - App.Now);
                    break;
                case 2:
                    _remainingTimeText.text = string.Empty;
                    break;
                case 3:
                    // An end date of DateTime.MaxValue marks an event with no deadline, so no
                    // countdown is shown.
                    if (questVO.master.end_at_dateTime.Equals(System.DateTime.MaxValue))
                    {
                        _remainingTimeText.text = string.Empty;
                        break;
                    }

                    SetRemainingTime(questVO.master.end_at_dateTime - App.Now);
                    break;
                default:
                    _remainingTimeText.text = string.Empty;
                    break;
            }
        }

        private void SetRemainingTime(System.TimeSpan remainingTime)
        {
            //残り時間の表示.
            //1時間以内なら 何分後に更新される。
            //24時間以内なら 何時間。
            //24時間 以上なら何日.
            var hours = (float)remainingTime.TotalHours;

            // A negative span shows the expired label.
            if (hours < 0)
            {
                _remainingTimeText.text = "期限切れ";
            }
            else if (hours >= 24)
            {
                // Whole days, floored: 50 hours shows 2 days.
                _remainingTimeText.text = "あと" + Mathf.FloorToInt(hours / 24f) + "日";
            }
            else if (remainingTime.TotalHours < 1)
            {
                // Minutes round up through floor plus one: 30.5 minutes shows 31, and a span of
                // exactly zero shows 1.
                _remainingTimeText.text = "あと" + (Mathf.FloorToInt((float)remainingTime.TotalMinutes)+1) + "分";
            }
            else
            {
                // Hours also round up: 2.5 hours shows 3, and 23.5 hours shows 24.
                _remainingTimeText.text = "あと" + (Mathf.FloorToInt((float)hours)+1) + "時間";
            }

        }
        private void SetMainText(string name)
        {
            _mainText.text = name;
        }

        public bool isComplete()
        {
            return questVO.status == 2;
        }

        public int GetRewardItemKind()
        {
            return rewardItem.kind;
        }

        public int GetRewardItemNum()
        {
            return questVO.master.reward_item_amount;
        }

        public void OnClickCompleteButton()
        {
            // The row's addAction delegate receives this cell, so the handler can read its quest
            // and reward through the public members.
            _questListItemVO.addAction(this);
        }

    }

}
