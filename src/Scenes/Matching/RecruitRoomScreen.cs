/*
 * Drives the raid recruitment room while players gather. Initialize fills the boss and cost
 * display from the two VOs. It starts a periodic poll, subscribes to the matching status and to
 * count changes of the player list, and wires the stamp send and receive handlers. Update counts
 * down the remaining time against a millisecond-of-hour baseline. Every exit goes through
 * QuitRoom: countdown expiry, a CLOSE or TIMEOUT status, a connection error, an app pause, the
 * cancel button and a failed battle start. QuitRoom tears down subscriptions and overlay changes,
 * calls matchingProxy.Quit and then returns to an earlier screen with a message. A successful
 * BattleStart instead stops polling and hands off to the raid battle scene.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Util;
using Jalriren.Sound;
using Jalriren.UI;
using System.Linq;

namespace Scenes.Matching
{
    public class RecruitRoomScreen : ScreenBase
    {
        /// <summary>
        /// The back or return action runs the same handler as the cancel button, so it also quits
        /// the room.
        /// </summary>
        public override System.Action onReturnClick { get { return OnClickCancelButton; } }
        public override bool tapModalToClose { get { return false; } }

        /// <summary>
        /// NORMAL is the active state. UNCONNECTED is set by a connection error and SLEEP by an app
        /// pause. Both non-normal states stop the countdown in Update and make the connection-error
        /// handler return early.
        /// </summary>
        private enum State
        {
            NORMAL = 1,
            UNCONNECTED,
            SLEEP
        }
        private State _state = State.NORMAL;
        /// <summary>
        /// Seconds left as of the moment stored in fStartTime, not a live value. Update subtracts
        /// the elapsed time from it each frame.
        /// </summary>
        private ReactiveProperty<float> _restTime = new ReactiveProperty<float>(0.0f);

        private RaidMasterVO _raidMasterVO = null;
        private MatchingVO _matchingVO = null;

        private IDisposable _pollSubscription = null;
        private IDisposable _stateSubscription = null;
        private IDisposable _joinSubscription = null;

        [SerializeField]
        private RequirePlayerLamps _playerLamps = default;
        [SerializeField]
        private RawImage _difficultyImage = default;
        [SerializeField]
        private EnemyUnitIcon _enemyUnitIcon = default;
        [SerializeField]
        private Text _bossNameText = default;
        [SerializeField]
        private Text _requireNumText = default;
        [SerializeField]
        private GameObject _requireAPIcon = default;
        [SerializeField]
        private ItemIcon _requireItemIcon = default;
        [SerializeField]
        private AvatarBonusInfo _avatarBonusInfo = default;

        [SerializeField]
        private GameObject _raidPlayerListItemPrefab = default;
        [SerializeField]
        private Transform _raidPlayerListParent = default;
        [SerializeField]
        private Text _restTimeText = default;
        [SerializeField]
        private StampModule _stampModule = default;
        [SerializeField]
        private GameObject _secretRoomIconGO = default;
        [SerializeField]
        private SEContainer _stampSE = default;
        [SerializeField]
        private SEContainer _matchingSE = default;

        [SerializeField]
        private ShadingButton _callNPCButton = default;

        /// <summary>
        /// Rows built for the current players. OnClickBattleStartButton counts these rows, and
        /// ReceivePlayerStamp searches them by player id.
        /// </summary>
        private List<RaidPlayerListItem> _createdListItem = new List<RaidPlayerListItem>();
		/// <summary>
		/// Holds the value returned by DispHomeButton(false) in Initialize. DisposeSubscriptions
		/// re-shows the home button only when that value was true.
		/// </summary>
		private bool homeButtonBehind;

        /// <summary>
        /// Milliseconds within the current hour (0 to 3,599,999) at which _restTime was set. It is
        /// shifted back one hour when Update sees the hour roll over.
        /// </summary>
        private float fStartTime;

        private bool _displayAvatarBonus;

        private const int MAX_MEMBER_NUM = 3;

        private void Update()
        {
            if (_state == State.SLEEP || _state == State.UNCONNECTED) return;

            // Once _restTime is set to 0 on expiry, this return stops any further countdown work,
            // so expiry quits only once.
            if (_restTime.Value <= 0.0f) return;

            float restTime;
            // Milliseconds since the start of the current hour. For example, a time of
            // 10:05:30.250 gives 5*60000 + 30*1000 + 250 = 330250.
            var startTime = (App.Now.Minute * 60 * 1000) + (App.Now.Second * 1000) + (App.Now.Millisecond);
            // A smaller value than the baseline means the hour rolled over. Example: a baseline of
            // 59:50.000 is 3590000 and the current time 00:05.000 is 5000. The baseline becomes
            // -10000 and the elapsed time is 15000 ms. The shift persists, so later frames in the
            // new hour also measure correctly.
            if (startTime < fStartTime)
            {
                fStartTime -= (3600 * 1000);
            }
            // Example: left_sec 300 with 15000 ms elapsed gives 300 - 15 = 285 seconds shown.
            restTime = _restTime.Value - ((startTime - fStartTime) / 1000.0f);
            if (restTime < 0.0f)
            {
                restTime = 0.0f;
            }
            // Fires only on the frame where the computed time first reaches zero while the stored
            // value is still positive.
            if (_restTime.Value > 0.0f && restTime == 0.0f)
            {
                _restTime.Value = 0.0f;
                QuitRoom("時間切れのため、パーティを解散しました。");
            }

            _restTimeText.text = Utils.ConvertSecToTimeString(restTime, false, true);
        }

        /// <summary>
        /// Sets UNCONNECTED before quitting, so repeated errors and later pause events do not start
        /// a second quit.
        /// </summary>
        private void OnConnectionErrorCallback()
        {
            if (_state == State.SLEEP || _state == State.UNCONNECTED) return;

            _state = State.UNCONNECTED;
            QuitRoom("募集が中断されました");
        }

        /// <summary>
        /// Fields must be assigned first, because SetBossInfo, the subscriptions and the list build
        /// all read _matchingVO and _raidMasterVO.
        /// </summary>
        public void Initialize(MatchingVO matchingVO, RaidMasterVO raidMasterVO)
        {
            _raidMasterVO = raidMasterVO;
            _matchingVO = matchingVO;

            _state = State.NORMAL;

            SetBossInfo();
            SetPollTimer();

            _displayAvatarBonus = _matchingVO.hasBonusDrop();

            _avatarBonusInfo.gameObject.SetActive(_displayAvatarBonus);
            // The secret-room icon shows only when the matching has a non-empty secret_key.
            _secretRoomIconGO.SetActive(matchingVO.secret_key.Length != 0);

            // Hides the overlay and the home button for the room's lifetime. DisposeSubscriptions
            // restores both.
            SceneLoader.Instance.QuitOverlay();
			homeButtonBehind = SceneLoader.Instance.mainOverlay.DispHomeButton(false);

			// left_sec and the baseline taken next form the reference pair from which Update
			// measures elapsed time.
			_restTime.Value = (float)_matchingVO.left_sec;

            fStartTime = (App.Now.Minute * 60 * 1000) + (App.Now.Second * 1000) + (App.Now.Millisecond);

            _playerLamps.InstantiatePlayerLamps(matchingVO);
            UpdateRequiredItem();
            // 中止通知
            if (_stateSubscription != null) { _stateSubscription.Dispose(); _stateSubscription = null; }
            // CLOSE also closes the faye channel of the current matching and clears it before
            // quitting. TIMEOUT only quits. Any other status value is ignored.
            _stateSubscription = _matchingVO.status.Subscribe(a =>
            {
                if (a == (int)MatchingVO.STATUS.CLOSE)
                {
                    WindowManager.CloseAllWindow();
                    if (App.core.currentMatchingVO != null)
                    {
                        App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
                        App.core.currentMatchingVO = null;
                    }
                    QuitRoom("募集が中断されました");
                }

                if (a == (int)MatchingVO.STATUS.TIMEOUT)
                {
                    QuitRoom("接続がタイムアウトしました");
                }
            });
            // 入室通知
            if (_joinSubscription != null) { _joinSubscription.Dispose(); _joinSubscription = null; }
            // Sets the button state and builds the list once now. The count-change subscription
            // below reacts only to later changes.
            _callNPCButton.interactable = CheckMemberNumIsNotMax();
            UpdateScrollView();
            SetAvatarBonusInfo();
            // Runs on every add or remove in raidPlayers. A player leaving therefore also plays
            // the join sound and rebuilds the lamps and the list.
            _joinSubscription = _matchingVO.raidPlayers.ObserveCountChanged().Subscribe(_ =>
            {
                _callNPCButton.interactable = CheckMemberNumIsNotMax();
                SetAvatarBonusInfo();
                OnOtherPlayerJoin();
            });

            // Incoming stamps are routed to this screen until DisposeSubscriptions clears the
            // handler.
            App.proxy.fayeProxy.onStampReceive = ReceivePlayerStamp;

            // Offers every stamp master. Picking one sends its name through matchingProxy.Stamp.
            _stampModule.Initialize(App.core.stampMasters.Values.ToList(), (StampMasterVO stampMaster) =>
            {
                App.proxy.matchingProxy.Stamp(stampMaster.name, null);
            });
        }

        /// <summary>
        /// Shows either the item cost with the item icon or the AP cost with the AP icon, never
        /// both at once.
        /// </summary>
        private void UpdateRequiredItem()
        {
            if (_raidMasterVO.able_to_use_item)
            {
                _requireNumText.text = _raidMasterVO.required_item_num.ToString();
                _requireAPIcon.SetActive(false);
                _requireItemIcon.SetItemIcon(App.core.itemMasters[_raidMasterVO.required_item_code].asset_bundle_icon_path);
                _requireItemIcon.gameObject.SetActive(true);
            }
            else
            {
                _requireNumText.text = _raidMasterVO.required_ap.ToString();
                _requireAPIcon.SetActive(true);
                _requireItemIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Unity calls this on pause and resume. Only a pause (true) acts: it sets SLEEP, which
        /// halts the countdown, and quits the room. Resuming does nothing.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (_state == State.UNCONNECTED) return;

            if (pauseStatus)
            {
                _state = State.SLEEP;
                QuitRoom("募集が中断されました");
            }
        }

        private void SetBossInfo()
        {
            _enemyUnitIcon.SetFaceIcon(_matchingVO.enemyUnitMasterVO);
            _bossNameText.text = _matchingVO.enemyUnitMasterVO.name;
            // The difficulty value is used directly as an index into the difficulty icon array.
            _difficultyImage.texture = SceneLoader.Instance.uiAssets._raidDifficultyIcons[_matchingVO.difficulty];
        }

        private void SetAvatarBonusInfo()
        {
            if (_matchingVO.hasBonusDrop())
            {
                _avatarBonusInfo.SetData(_matchingVO);
            }
        }

        private void SetPollTimer()
        {
            // Polls every matching_poll_interval seconds and ignores the result callback. AddTo
            // ties the timer to this component's lifetime as well as to the explicit disposals.
            _pollSubscription = Observable.Interval(TimeSpan.FromSeconds(App.core.gameInfoVO.matching_poll_interval)).Subscribe(_ =>
            {
                App.proxy.matchingProxy.poll(null, www => { });
            }).AddTo(this);
        }

        private void OnOtherPlayerJoin()
        {
            _matchingSE.PlaySE();
            // Syncs the VO's member_count with the list before the lamps are rebuilt from that VO.
            _matchingVO.member_count = _matchingVO.raidPlayers.Count;
            _playerLamps.InstantiatePlayerLamps(_matchingVO);
            UpdateScrollView();
        }

        /// <summary>
        /// Rebuilds every row from scratch. idx gives each row its zero-based position in the party
        /// order.
        /// </summary>
        private void UpdateScrollView()
        {
            ClearScrollView();
            var players = _matchingVO.raidPlayers;
            var idx = 0;
            foreach (RaidPlayerVO playerVO in players)
            {
                var item = GameObject.Instantiate(_raidPlayerListItemPrefab).GetComponent<RaidPlayerListItem>();
                item.Initialize(playerVO, idx, _displayAvatarBonus);
                item.transform.SetParent(_raidPlayerListParent, false);
                _createdListItem.Add(item);
                ++idx;
            }
        }

        private void ClearScrollView()
        {
            // The list is cleared at once, but Unity's Destroy takes effect at the end of the
            // frame. Old children can still exist briefly after a rebuild, yet lookups only see
            // the new rows.
            _createdListItem.Clear();
            foreach (Transform child in _raidPlayerListParent)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        public void OnClickBattleStartButton()
        {
            // Uses the row count, which equals raidPlayers.Count after each rebuild. Three or more
            // players start the battle directly; fewer ask for confirmation first.
            if (_createdListItem.Count >= MAX_MEMBER_NUM)
            {
                BattleStart();
            }
            else
            {
                var confirmWindow = YesNoWindow.Build("確認", "まだメンバーが3人揃っていませんが、出撃しますか？", BattleStart, null, "はい", "いいえ");
                WindowManager.OpenWithModal(confirmWindow);
            }
        }

        private bool CheckMemberNumIsNotMax()
        {
            return _matchingVO.raidPlayers.Count < MAX_MEMBER_NUM;
        }

        public void OnClickCallNPCButton()
        {
            var confirmWindow = YesNoWindow.Build("確認", "助っ人を呼び、メンバーに参加させます。よろしいですか？", CallNPCHandler, null, "はい", "いいえ");
            WindowManager.OpenWithModal(confirmWindow);
        }

        /// <summary>
        /// Handler for the disabled NPC button: it only explains that the party is full.
        /// </summary>
        public void OnClickCallNPCButtonInActive()
        {
            var confirmWindow = ConfirmWindow.Build("確認", "既にメンバーが一杯です。");
            WindowManager.OpenWithModal(confirmWindow);
        }

        private void CallNPCHandler()
        {
            // Checks the count again because players may have joined while the confirmation dialog
            // was open. The CallGhost completion callback does nothing here.
            if (CheckMemberNumIsNotMax())
            {
                App.proxy.matchingProxy.CallGhost(_matchingVO, () =>
                {
				});
            }
            else
            {
                var confirmWindow = ConfirmWindow.Build("確認", "既にメンバーが一杯です。");
                WindowManager.OpenWithModal(confirmWindow);
            }
        }

        private void BattleStart()
        {
            // Passes the raid code and the current player count. Success is judged by whether
            // currentRaidBattle was set, and both a missing battle and a request error quit with
            // the error title.
            App.proxy.battleProxy.EnemyPop(_matchingVO.raid_code, _matchingVO.raidPlayers.Count, mode_num =>
            {
                if (App.core.currentRaidBattle != null)
                {
                    // Stops polling before leaving for the battle scene. The raid master,
                    // difficulty and secret key are then stored on App.core for the battle.
                    if (_pollSubscription != null) { _pollSubscription.Dispose(); _pollSubscription = null; }
                    App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id);
                    App.core.currentRaidBattle.LoadScene();
                    App.core.currentRaidMasterVO = _raidMasterVO;
                    App.core.currentDifficulty = _matchingVO.difficulty;
                    App.core.currentSecretKey = _matchingVO.secret_key;
                }
                else
                {
                    QuitRoom("戦闘開始に失敗しました。", "エラー");
                }
            }, www =>
            {
                QuitRoom("戦闘開始に失敗しました。", "エラー");
            });
        }

        private void QuitRoom(string mes, string titleMes = "確認")
        {
            // Teardown runs before the quit request, so status and count callbacks cannot fire
            // again during the return.
            DisposeSubscriptions();
            WindowManager.CloseAllWindow();
            // Success and failure of Quit both return to the earlier screen. The failure path also
            // closes the current matching's faye channel first.
            App.proxy.matchingProxy.Quit(() => ReturnPreScreen(mes, titleMes),
            _ =>
            {
                //Fayeの通信ができていなかったときのためにここで閉じてしまう
                if (App.core.currentMatchingVO != null)
                {
                    App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
                }
                ReturnPreScreen(mes, titleMes);
            });
        }

        private void ReturnPreScreen(string mes, string titleMes = "確認")
        {
            // When no earlier screen is returned, all screens close and the main overlay is hidden
            // without showing the message.
            var preScreen = ScreenManager.GetPreScreen(2);
            if (preScreen == null)
            {
                ScreenManager.CloseAllScreen();
                App.sceneLoader.mainOverlayGO.SetActive(false);
                return;
            }
            ScreenManager.Open(preScreen, isBackToPreScreen: false);
            var confirmWindow = ConfirmWindow.Build(titleMes, mes);
            WindowManager.OpenWithModal(confirmWindow);
        }

        private void ReceivePlayerStamp(int player_id, string stamp_name)
        {
            // Stamps from a player id with no row in the list are ignored.
            var raidPlayerListItem = _createdListItem.FirstOrDefault(a => a.playerVO.id == player_id);
            if (raidPlayerListItem == null) return;

            _stampSE.PlaySE();
            _stampModule.ShowStampBalloon(player_id, stamp_name, raidPlayerListItem.partyOrder);
        }

        public void OnClickCancelButton()
        {
            QuitRoom("募集を中断しました。");
        }

        private void DisposeSubscriptions()
        {
            if (_stateSubscription != null) { _stateSubscription.Dispose(); _stateSubscription = null; }
            if (_joinSubscription != null) { _joinSubscription.Dispose(); _joinSubscription = null; }
            if (_pollSubscription != null) { _pollSubscription.Dispose(); _pollSubscription = null; }
            // Also clears the row list, so stamps arriving after teardown find no player.
            _createdListItem.Clear();

            App.proxy.fayeProxy.onStampReceive = null;

            SceneLoader.Instance.EnterOverlay();
            if (homeButtonBehind)
                SceneLoader.Instance.mainOverlay.DispHomeButton(true);
        }

        protected override System.Action onBeforeClose
        {
            get
            {
                // Disposes the stamp module when the screen closes.
                return _stampModule.Dispose;
            }
        }
    }
}
