/*
 * Defines one garden event for spirit ranking and controls the season button that opens its info
 * window. If tutorial 905 is still locked, choosing the event plays that tutorial and then opens
 * the description window. Otherwise it fetches the ranking and opens the top-three popup when
 * there is at least one entry. The inherited _callback is passed to whichever of these windows
 * opens, or called directly when the ranking comes back empty.
 */
namespace Scenes.Event
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using Jalriren.UI;
    using Jalriren.Core;
    using Jalriren.SceneController;
    using Jalriren.VO;

    public class SpiritRankingEventManager : GardenEventBase
    {
        [SerializeField] GameObject _spiritRankingPopUpWindow;
        [SerializeField] GameObject _spiritRankingInfoWindow;
        [SerializeField] GameObject _spiritRankingDescWindow;

        protected override List<GardenEventListItem> CreateEventList()
        {
            var eventList = new List<GardenEventListItem>();
            var spiritRandkingListItem = new GardenEventListItem();

            // SetSeasonEventButton hard-codes the same start and end dates again, so both places
            // must change together.
            spiritRandkingListItem.Initialize(
                new DateTime(2018, 5, 16),
                new DateTime(2018, 5, 18),
                () =>
                {
                    if (!App.core.playerVO.IsUnlockTutorial(905))
                    {
                        // Touches stay blocked while the tutorial is requested; the second
                        // callback given to Show clears the block.
                        TutorialPlayer.Instance.SetNotTouchModal(true);

                        AppProxy.Instance.tutorialProxy.Show(905, (tutorialVO) =>
                        {
                            // チュートリアル開始
                            TutorialPlayer.Instance.Init(tutorialVO, () =>
                            {
                                // チュートリアル終了時に遷移
                                var eventDescWindow = Instantiate(_spiritRankingDescWindow).GetComponent<EventDescWindow>();
                                eventDescWindow.Initialize(_callback);
                                WindowManager.OpenWithModal(eventDescWindow, true);
                            });
                        }, () =>
                                  {
                                      TutorialPlayer.Instance.SetNotTouchModal(false);
                                  });
                    }
                    else
                    {
                        // ランキング取得
                        App.proxy.spiritRankingProxy.GetRanking(rankingList =>
                        {
                            // Only rankingList[0] goes to the popup. An empty list skips the popup
                            // and runs the callback at once.
                            if (rankingList.Count > 0)
                            {
                                var spiritRankingTopThreeWindow = Instantiate(_spiritRankingPopUpWindow).GetComponent<SpiritRankingTopThreeWindow>();
                                spiritRankingTopThreeWindow.Initialize(rankingList[0], _callback);
                                WindowManager.OpenWithModal(spiritRankingTopThreeWindow, true);
                            }
                            else
                            {
                                _callback();
                            }
                        });
                    }
                });

            eventList.Add(spiritRandkingListItem);
            return eventList;
        }

        public override void SetSeasonEventButton(ShadingButton button)
        {
            var startDate = new DateTime(2018, 5, 16);
            var endDate = new DateTime(2018, 5, 18);
            var nowDate = App.Now;

            // The start is inclusive and the end exclusive, so at exactly the end moment the
            // button is hidden. While the button is shown, each click creates a new info window.
            if (nowDate.CompareTo(startDate) >= 0 && App.Now.CompareTo(endDate) < 0)
            {
                button.gameObject.SetActive(true);
                button.onClick.AddListener(() =>
                {
                    var spiritRankingInfoWindow = Instantiate(_spiritRankingInfoWindow).GetComponent<SpiritRankingInfoWindow>();
                    spiritRankingInfoWindow.Initialize();
                    WindowManager.OpenWithModal(spiritRankingInfoWindow, true);
                });
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }
    }
}
