/*
 * Sets up the Christmas garden event. SetSeasonEventButton shows the event button only between a
 * fixed start and end time; during that span, pressing it fetches the total chicken count and
 * opens an info window, and outside it the button is hidden. CreateEventList returns one event
 * entry over the same span. If the player has not yet unlocked tutorial 914, that entry's callback
 * plays the tutorial before opening the description window.
 */
using System;
using Jalriren.Core;
using Scenes.Event;
using Scenes.Shared;
using Jalriren.UI;

namespace Scenes.Event
{
    // クリスマス
    public class XmasEventManager : GardenEventBase
    {
        public override void SetSeasonEventButton(ShadingButton button)
        {
            var start = new DateTime(2018, 12, 19);
            var end = new DateTime(2018, 12, 26, 15, 0, 0);
            var now = App.Now;

            // Start is inclusive and end is exclusive: CompareTo returns zero at the exact start,
            // which passes, and zero at the exact end, which fails.
            if (now.CompareTo(start) >= 0 && App.Now.CompareTo(end) < 0)
            {
                button.gameObject.SetActive(true);
                button.onClick.AddListener(() =>
                {
                    App.proxy.eventProxy.XmasEventTotalChickenCount(total =>
                    {
                        var infoWindow = Instantiate(_infoWindow).GetComponent<XmasInfoWindow>();
                        infoWindow.Initialize(total);
                        Jalriren.SceneController.WindowManager.OpenWithModal(infoWindow, true);
                    });
                });
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }

        protected override System.Collections.Generic.List<GardenEventListItem> CreateEventList()
        {
            var list = new System.Collections.Generic.List<GardenEventListItem>();
            var eventCycle = new GardenEventListItem();
            eventCycle.Initialize(new DateTime(2018, 12, 19), new DateTime(2018, 12, 26, 15, 0, 0), () =>
            {
                if (!App.core.playerVO.IsUnlockTutorial(914))
                {
                    // Touch input stays blocked while the tutorial is fetched; the third callback
                    // passed to Show lifts that block again.
                    TutorialPlayer.Instance.SetNotTouchModal(true);
                    AppProxy.Instance.tutorialProxy.Show(914, tutorialVO =>
                    {
                        TutorialPlayer.Instance.Init(tutorialVO, () =>
                        {
                            // The description window opens only after the tutorial finishes, and
                            // it receives the base class's _callback.
                            var window = Instantiate(_descWindow).GetComponent<EventDescWindow>();
                            window.Initialize(_callback);
                            Jalriren.SceneController.WindowManager.OpenWithModal(window, true);
                        });
                    }, () => { TutorialPlayer.Instance.SetNotTouchModal(false); });
                }
            });
            list.Add(eventCycle);
            return list;
        }

        /// <summary>
        /// Prefabs for the info window and the description window, instantiated anew each time one
        /// is opened.
        /// </summary>
        [UnityEngine.SerializeField] private UnityEngine.GameObject _infoWindow;
        [UnityEngine.SerializeField] private UnityEngine.GameObject _descWindow;
    }
}
