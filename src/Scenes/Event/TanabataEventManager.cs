/*
 * Drives the event's garden feature. It registers the event with its time window, shows or hides
 * the event button, and decides whether a clickable shadow appears when the player visits their
 * own garden or another player's. Progress lives in the saved GardenAreaStatus singleton: a pop
 * chance that rises by 30 per new other-garden visit and drops back to 10 after a hit, a visit
 * counter that lets the own garden receive an area after 10 visits, and area codes drawn from a
 * weighted list. OnClickShadow opens the area info screen for whichever garden was visited last.
 */
using Jalriren.Core;
using Jalriren.Proxy;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.UI;
using Scenes.WorldMap;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scenes.Event
{
    public class TanabataEventManager : GardenEventBase
    {
        [SerializeField]
        private GameObject _shadowButtton;

        [SerializeField]
        private GameObject _areaScreenPrefab;

        [SerializeField]
        private GameObject _descWindow;

        [SerializeField]
        private GameObject _eventWindow;

        [SerializeField]
        private GameObject _kumoPrefab;

        /// <summary>
        /// Area rolled for the other garden currently visited; 0 means no shadow there.
        /// </summary>
        private int _otherGardenAreaCode;

        private int _otherPlayerID;

        /// <summary>
        /// Static, so the last visited garden kind is shared by every instance and readable through
        /// isMyGarden without an instance; VisitMyGarden sets it true and VisitOtherGarden sets it
        /// false.
        /// </summary>
        private static bool _isMyGarden = true;

        /// <summary>
        /// One weighted pool of 20 entries: the first code appears once, the second 9 times, the
        /// third 6 and the fourth 4, so SelectArea picks them with chances of 5%, 45%, 30% and 20%.
        /// </summary>
        private List<List<int>> rankEventAreaCordes = new List<List<int>>
        {
            new List<int>
            {
                eventAreaCodes[ 0 ], eventAreaCodes[ 1 ], eventAreaCodes[ 1 ], eventAreaCodes[ 1 ],
                eventAreaCodes[ 1 ], eventAreaCodes[ 1 ], eventAreaCodes[ 1 ], eventAreaCodes[ 1 ],
                eventAreaCodes[ 1 ], eventAreaCodes[ 1 ], eventAreaCodes[ 2 ], eventAreaCodes[ 2 ],
                eventAreaCodes[ 2 ], eventAreaCodes[ 2 ], eventAreaCodes[ 2 ], eventAreaCodes[ 2 ],
                eventAreaCodes[ 3 ], eventAreaCodes[ 3 ], eventAreaCodes[ 3 ], eventAreaCodes[ 3 ]
            }
        };

        /// <summary>
        /// Three spots for the shadow button; Random.Range(0, 3) with int arguments excludes 3, so
        /// any of the three can be picked.
        /// </summary>
        private List<Vector2> shadowPositon = new List<Vector2>
        {
            new Vector2( -150f, 100f ),
            new Vector2( -80f, -300f ),
            new Vector2( 380f, 40f )
        };

        public static bool isMyGarden
        {
            get { return _isMyGarden; }
        }

        //　初期化　////////////////////////////

        private static List<int> eventAreaCodes = new List<int> { 3720101, 3720102, 3720103, 3720104 };

        protected override List<GardenEventListItem> CreateEventList()
        {
            List<GardenEventListItem> list = new List<GardenEventListItem>();

            GardenEventListItem a = new GardenEventListItem();
            // Shows the tutorial only while it is still locked. When the tutorial finishes, the
            // description window opens with the inherited _callback; the second callback lifts the
            // touch block set just before.
            a.Initialize(new DateTime(2018, 7, 4), new DateTime(2018, 7, 18, 15, 0, 0), () =>
            {
                if (!App.core.playerVO.IsUnlockTutorial(908))
                {
                    TutorialPlayer.Instance.SetNotTouchModal(true);
                    AppProxy.Instance.tutorialProxy.Show(908, (tutorialVO) =>
                    {
                        TutorialPlayer.Instance.Init(tutorialVO, () =>
                        {
                            var gardenBattleDescWin = Instantiate(_descWindow).GetComponent<GardenBattleDescWindow>();
                            gardenBattleDescWin.Initialize(_callback);
                            WindowManager.OpenWithModal(gardenBattleDescWin);
                        });
                    }, () =>
                    {
                        TutorialPlayer.Instance.SetNotTouchModal(false);
                    });
                }
            });

            // Resets the pop chance to 10 each time the list is built, so the first new
            // other-garden visit afterwards rolls at 40.
            SavableSingleton<GardenAreaStatus>.Instance.otherGardenPopShadowRatio = 50 - 40;
            list.Add(a);

            return list;
        }

        public override void SetSeasonEventButton(ShadingButton button)
        {
            DateTime startDatetime = new DateTime(2018, 7, 4);
            DateTime endDatetime = new DateTime(2018, 7, 18, 15, 0, 0);
            DateTime now = App.Now;
            // The window includes its start and excludes its end; each button click opens a fresh
            // event window.
            if (now.CompareTo(startDatetime) >= 0 && App.Now.CompareTo(endDatetime) < 0)
            {
                button.gameObject.SetActive(true);
                button.onClick.AddListener(() =>
                {
                    TanabataWindow tanaWin = Instantiate(_eventWindow).GetComponent<TanabataWindow>();
                    tanaWin.Initialize();
                    WindowManager.OpenWithModal(tanaWin);
                });
            }
            else
            {
                button.gameObject.SetActive(false);
            }
        }

        //　フィールド更新　///////////////////////////

        public void OnClickShadow()
        {
            int areaCode = _otherGardenAreaCode;

            // Uses the saved own-garden area or the area rolled for the other garden, matching the
            // last Visit call.
            if (_isMyGarden)
            {
                areaCode = SavableSingleton<GardenAreaStatus>.Instance.myGardenAreaCode;
            }

            AreaInfoScreen areaInfoScreen = Instantiate(_areaScreenPrefab).GetComponent<AreaInfoScreen>();
            AreaMasterVO areaMasterVO = MasterVO.Instance.AreaMasterDic[areaCode];

            // The callback stores _otherPlayerID into otherGardenUserID, and VisitOtherGarden
            // compares against it, so returning to that same player skips a new roll and keeps
            // _otherGardenAreaCode.
            areaInfoScreen.Initialize(MasterVO.Instance.RegionMasterDic[areaMasterVO.region_code], areaMasterVO, null, () =>
            {
                SavableSingleton<GardenAreaStatus>.Instance.otherGardenUserID = _otherPlayerID;
            }, null, true);
            ScreenManager.Open(areaInfoScreen);
        }

        public void VisitMyGarden()
        {
            // The own garden gets an area only while its code is 0 and at least 10 new
            // other-garden visits have been counted; the counter then restarts. Once the code is
            // nonzero it stays, so the shadow shows on every later own-garden visit.
            if (SavableSingleton<GardenAreaStatus>.Instance.myGardenAreaCode == 0 && SavableSingleton<GardenAreaStatus>.Instance.otherGardenVisitCount >= 10)
            {
                SavableSingleton<GardenAreaStatus>.Instance.myGardenAreaCode = SelectArea();
                SavableSingleton<GardenAreaStatus>.Instance.otherGardenVisitCount = 0;
            }

            if (SavableSingleton<GardenAreaStatus>.Instance.myGardenAreaCode == 0)
            {
                _shadowButtton.SetActive(false);
            }
            else
            {
                _shadowButtton.SetActive(true);
                _shadowButtton.GetRectTransform().anchoredPosition = shadowPositon[ UnityEngine.Random.Range( 0, 3 ) ];
                Instantiate( _kumoPrefab, _shadowButtton.transform );
            }

            _isMyGarden = true;
        }

        public void VisitOtherGarden(int otherPlayerID)
        {
            // Rolls only when this visit is not for the ID stored in otherGardenUserID. The end of
            // this method clears that ID to 0, so only a return through OnClickShadow's callback
            // reuses the previous roll.
            if (SavableSingleton<GardenAreaStatus>.Instance.otherGardenUserID != otherPlayerID)
            {
                _otherPlayerID = otherPlayerID;
                _otherGardenAreaCode = 0;
                // After a reset to 10, the first roll succeeds below 40. A miss raises the next
                // chance to 70, then to 100, which always pops because Random.Range(0, 100) tops
                // out at 99.
                SavableSingleton<GardenAreaStatus>.Instance.otherGardenPopShadowRatio += 30;

                if (isRandomPop(SavableSingleton<GardenAreaStatus>.Instance.otherGardenPopShadowRatio))
                {
                    _otherGardenAreaCode = SelectArea();
                    SavableSingleton<GardenAreaStatus>.Instance.otherGardenPopShadowRatio = 50 - 40;
                }

                SavableSingleton<GardenAreaStatus>.Instance.otherGardenVisitCount++;
            }

            if (_otherGardenAreaCode == 0)
            {
                _shadowButtton.SetActive(false);
            }
            else
            {
                _shadowButtton.SetActive(true);
                _shadowButtton.GetRectTransform().anchoredPosition = shadowPositon[UnityEngine.Random.Range(0, 3)];
                Instantiate(_kumoPrefab, _shadowButtton.transform);
            }

            _isMyGarden = false;
            SavableSingleton<GardenAreaStatus>.Instance.otherGardenUserID = 0;
        }

        public void HideShadow()
        {
            _shadowButtton.SetActive(false);
        }

        public void ShowShadow()
        {
            if( _isMyGarden )
            {
                // Restores visibility from the stored area codes without rolling again, unlike the
                // Visit methods.
                _shadowButtton.SetActive( 0 != SavableSingleton<GardenAreaStatus>.Instance.myGardenAreaCode );
            }
            else
            {
                _shadowButtton.SetActive( 0 != _otherGardenAreaCode );
            }
        }

        private int SelectArea()
        {
            // Fixed at 0, so only the one pool is ever used.
            int eventStatus = 0;
            int index = UnityEngine.Random.Range(0, rankEventAreaCordes[eventStatus].Count);
            return rankEventAreaCordes[eventStatus][index];
        }

        private bool isRandomPop(int ratio)
        {
            // True with a chance of ratio percent: Range(0, 100) yields 0 to 99, so a ratio of 0
            // or below never pops and 100 or above always does.
            return UnityEngine.Random.Range(0, 100) < ratio;
        }

        public static bool isGardenArea(int areaCode)
        {
            // Checks whether an area code is one of the four event areas.
            return eventAreaCodes.Contains(areaCode);
        }
    }
}
