/*
 * Lets the player choose how many tickets to spend on repeated runs of one quest area and sends
 * that request. Initialize reads the ticket stock, sets a starting count and hooks the plus and
 * minus press and release handlers. Holding a button makes the handler re-schedule itself through
 * Invoke at shorter and shorter intervals, and each step wraps the count within stock and the 50
 * cap, then re-runs RefreshUseButton. RefreshUseButton stores the party list and an AP snapshot
 * that the checks and Update read. Confirming opens a window, then a server call whose reply opens
 * the reward window and resets the count; the blocked button instead explains the first check that
 * failed.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using System.Linq;

namespace Scenes.WorldMap {
    /// <summary>
    /// All counts, the party list and the AP snapshot are fields shared by the press handlers,
    /// Update, the confirm lambda and the server reply, so each path sees whatever the last one
    /// wrote.
    /// </summary>
    public class SpeedTicketModule : MonoBehaviour {
        #region Constant
        /// <summary>
        /// 初回タップ時の増加枚数
        /// </summary>
        private int _fristUseSpeedTicketNum = 10;

        /// <summary>
        /// 時の巻物を利用できる最大割合;
        /// </summary>
        private int _canUseMaxSpeedTicketNum = 50;

        /// <summary>
        /// 初回タップ時の増加枚数までの長押し時間
        /// </summary>
        private const float FIRST_UPDATE_TIME = 0.5f;

        /// <summary>
        /// 急加速枚数までの長押し時間
        /// </summary>
        private const float MAX_UPDATE_TIME = 0.1f;
        #endregion

        #region Field
        /// <summary>
        /// 時の巻物使用回数
        /// </summary>
        private int _useTicketNum;
        /// <summary>
        /// 時の巻物所持枚数
        /// </summary>
        private int _haveTicketNum;

        /// <summary>
        /// クエストエリアデータ
        /// </summary>
        private AreaMasterVO _areaMasterVO;

        /// <summary>
        /// クエストリージョンデータ
        /// </summary>
        private RegionMasterVO _regionMasterVO;

        /// <summary>
        /// クエストに行くパーティ達
        /// </summary>
        private List<int> _currentPartyIndexes;

        /// <summary>
        /// 現在の最大AP
        /// </summary>
        private int _currentAp;

        /// <summary>
        /// 時の巻物使用時のコールバック
        /// </summary>
        private System.Action _useSpeedTicketCallBack;

        /// <summary>
        /// 演出終了後のコールバック
        /// </summary>
        private System.Action _resultCallBack;

        /// <summary>
        /// アクティブか
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// 右ボタン押下中か
        /// </summary>
        private bool _pushingRightButton;

        /// <summary>
        /// 左ボタン押下中
        /// </summary>
        private bool _pushingLeftButton;

        /// <summary>
        /// 更新感覚
        /// </summary>
        private float _updateTime = FIRST_UPDATE_TIME;

        #region View
        /// <summary>
        /// 右ボタン
        /// </summary>
        [SerializeField]
        private ShadingButton _rightButton;

        /// <summary>
        /// 左ボタン
        /// </summary>
        [SerializeField]
        private ShadingButton _leftButton;

        /// <summary>
        /// 時の巻物枚数テキスト
        /// </summary>
        [SerializeField]
        private Text _speedTicketNum;

        /// <summary>
        /// 使用する時の巻物枚数
        /// </summary>
        [SerializeField]
        private Text _useSpeedTicketNum;

        /// <summary>
        /// 使用ボタン
        /// </summary>
        [SerializeField]
        private Button _speedTicketUseButton;

        /// <summary>
        /// 時の巻物使用時の確認ウィンドウプレファブ
        /// </summary>
        [SerializeField]
        private GameObject _speedTicketUseInfoWindowPrefab;

        /// <summary>
        /// 報酬ウィンドウ(ログ表示可)
        /// </summary>
        [SerializeField]
        private GameObject _ticketRewardWindowPrefab;

        /// <summary>
        /// 使用不可ボタン
        /// </summary>
        [SerializeField]
        private Button _speedTicketCantUseButton;

        /// <summary>
        /// AP購入ウィンドウプレファブ
        /// </summary>
        [SerializeField]
        private GameObject _buyApWindowPrefab;
        #endregion
        #endregion

        #region Method
        /// <summary>
        /// 描画中か
        /// </summary>
        /// <value>The is active.</value>
        public bool isActive {
            get {
                // Set to true by Initialize; no code in this class sets it back to false.
                return _isActive;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="areaMasterVO">Area master vo.</param>
        /// <param name="regionMasterVO">Region master vo.</param>
        /// <param name="partyIndexes">Party indexes.</param>
        /// <param name="useSpeedTicketCallBack">Use speed ticket call back.</param>
        /// <param name="resultCallback">Result callback.</param>
        public void Initialize(AreaMasterVO areaMasterVO, RegionMasterVO regionMasterVO, List<int> partyIndexes, System.Action useSpeedTicketCallBack, System.Action resultCallback) {
            _areaMasterVO = areaMasterVO;
            _regionMasterVO = regionMasterVO;
            _isActive = true;
            // Takes the first item master whose kind is SPEED_TICKET as the ticket; if none exists,
            // FirstOrDefault yields a default pair and have_num throws.
            ItemMasterVO speedTicketMaster = App.core.itemMasters.Where(vo => vo.Value.kind == (int)ItemMasterVO.ITEM_KIND.SPEED_TICKET).FirstOrDefault().Value;
            // Stock comes from the master's have_num; the reply handler in UseSpeedTicket re-reads
            // it the same way after a use.
            _haveTicketNum = speedTicketMaster.have_num;
            _speedTicketNum.text = _haveTicketNum.ToString();
            // The starting count is the largest usable amount (limited by stock, AP, the region's
            // entry count and 50, floored at 1), then capped to 10 here. With stock 30, AP 250, 10
            // AP per run and no region entry: 25, shown as 10.
            _useTicketNum = SpeedTicketCanUseMaxNum();
            if (_useTicketNum > _fristUseSpeedTicketNum) {
                _useTicketNum = _fristUseSpeedTicketNum;
            }
            _useSpeedTicketNum.text = _useTicketNum.ToString();
            _useSpeedTicketCallBack = useSpeedTicketCallBack;
            _resultCallBack = resultCallback;
            // Stores the party list and the AP snapshot that Update, the press handlers and the
            // use flow read; before this call _currentPartyIndexes is not set.
            RefreshUseButton(partyIndexes);
            _rightButton.onPressed = OnClickPlusUseSpeedTicketNum;
            _rightButton.onReleased = UpPlusUseSpeedTicketNum;
            // Clearing the pushing flags makes any repeat still scheduled from an earlier session
            // return at its flag check.
            _pushingRightButton = false;
            _leftButton.onPressed = OnClickMinusUseSpeedTicketNum;
            _leftButton.onReleased = UpMinusUseSpeedTicketNum;
            _pushingLeftButton = false;
        }

        /// <summary>
        /// 使用不可時のリフレッシュ
        /// </summary>
        private void Update() {
            // Polls only while the blocked button is showing. If AP has changed since the last
            // refresh, the use button is re-evaluated. RefreshUseButton updates _currentAp, so
            // this runs once per change.
            if (_speedTicketCantUseButton.IsActive() && _currentAp != App.core.playerVO.ap) {
                RefreshUseButton (_currentPartyIndexes);
            }
        }

        /// <summary>
        /// 使用可能かのチェック
        /// </summary>
        /// <returns><c>true</c>, if sufficient party was hased, <c>false</c> otherwise.</returns>
        /// <param name="partyIndexes">Party indexes.</param>
        private bool CanUseSpeedTicket(List<int> partyIndexes) {
            // This is the only place the party list is stored, so each RefreshUseButton call
            // replaces the list that later checks and UseSpeedTicket use.
            _currentPartyIndexes = partyIndexes;
            // All conditions must hold: at least one party, AP for count × required_ap, enough
            // region entries, a count above 0 and no more than the stock. With count 5 and
            // required_ap 10, _currentAp must be at least 50.
            return (HasSufficentPartyNum() && HasSufficientAP(_useTicketNum) && HasSufficientCharQuestNum(_useTicketNum) && _useTicketNum > 0 && _useTicketNum <= _haveTicketNum);
        }

        /// <summary>
        /// 十分なAPをもっているか
        /// </summary>
        /// <returns><c>true</c>, if sufficient AP was hased, <c>false</c> otherwise.</returns>
        /// <param name="times">ボタンを押した回数</param>
        private bool HasSufficientAP(int times = 1) {
            // Compares against the snapshot taken in RefreshUseButton, not live AP; with times 3
            // and required_ap 12, 36 AP is needed.
            return _currentAp >= (_areaMasterVO.required_ap * times);
        }

        /// <summary>
        /// キャラクエストの残り回数十分にあるか
        /// </summary>
        /// <returns><c>true</c>, if sufficient char quest num was hased, <c>false</c> otherwise.</returns>
        /// <param name="times">ボタンを押した回数</param>
        private bool HasSufficientCharQuestNum(int times = 1) {
            // A region with no charRegions entry passes. A region with an entry passes only if its
            // first matching enterable_count covers times; with 3 left, up to 3 is allowed.
            if (App.core.playerVO.charRegions.Exists (vo => vo.region_code == _areaMasterVO.region_code)) {
                int remainingNum = App.core.playerVO.charRegions.Where (vo => vo.region_code == _areaMasterVO.region_code).First ().enterable_count;
                if (remainingNum >= times) {
                    return true;
                }
            } else {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 十分なパーティ数は選んでいるか
        /// </summary>
        /// <returns><c>true</c>, if sufficent party num was hased, <c>false</c> otherwise.</returns>
        private bool HasSufficentPartyNum() {
            return (_currentPartyIndexes.Count >= 1);
        }

        /// <summary>
        /// 使用可能枚数のチェック
        /// </summary>
        private void CheckUseSpeedTicketNum() {
            // The bound here is stock capped at 50 only; AP and region limits are enforced by the
            // use button check instead.
            int speedTicketCanUseMaxNum = _haveTicketNum;
            // 50回に制限する
            if (speedTicketCanUseMaxNum > _canUseMaxSpeedTicketNum) {
                speedTicketCanUseMaxNum = _canUseMaxSpeedTicketNum;
            }
            // The count wraps. Going below 1 jumps to the bound, and going past the bound returns
            // to 1. With stock 30, minus from 1 gives 30 and plus from 30 gives 1.
            if (_useTicketNum < 1) {
                _useTicketNum = speedTicketCanUseMaxNum;
            } else if(_useTicketNum > speedTicketCanUseMaxNum) {
                _useTicketNum = 1;
            }
            _useSpeedTicketNum.text = _useTicketNum.ToString();
        }

        /// <summary>
        /// パーティ一覧の＋ボタンを押した時
        /// </summary>
        public void OnClickPlusUseSpeedTicketNum() {
            _pushingRightButton = true;
            // Each new press resets the repeat delay to 0.5 s, so speed-up from an earlier hold
            // does not carry over.
            _updateTime = FIRST_UPDATE_TIME;
            OnPlusUseSpeedTicketNum();
        }

        /// <summary>
        /// パーティ一覧の＋ボタンを押した時
        /// </summary>
        public void OnPlusUseSpeedTicketNum() {
            // With no stock, the count never changes and no repeat is scheduled.
            if (_haveTicketNum == 0) {
                return;
            }
            // Stops the self-scheduled repeat once the button has been released.
            if (!_pushingRightButton) {
                return;
            }

            // 枚数加算
            _useTicketNum++;

            // 枚数チェック
            CheckUseSpeedTicketNum();
            // ボタンの状態更新
            RefreshUseButton(_currentPartyIndexes);

            // Re-schedules itself while held. The delay shrinks by 0.2 s per step and is clamped
            // at 0.1 s, so after the immediate first step the next steps come after 0.5 s, 0.3 s,
            // then 0.1 s each.
            Invoke("OnPlusUseSpeedTicketNum", _updateTime);
            _updateTime -= 0.2f;
            if (MAX_UPDATE_TIME > _updateTime) {
                _updateTime = MAX_UPDATE_TIME;
            }
        }

        /// <summary>
        /// ＋ボタンを押し終わった時
        /// </summary>
        public void UpPlusUseSpeedTicketNum () {
            // Cancels the pending repeat by method name, so the string must match the method's
            // name exactly.
            if (IsInvoking ("OnPlusUseSpeedTicketNum")) {
                CancelInvoke ("OnPlusUseSpeedTicketNum");
            }
            _pushingRightButton = false;
        }

        /// <summary>
        /// パーティ一覧の－ボタンを押した時
        /// </summary>
        public void OnClickMinusUseSpeedTicketNum() {
            // Mirrors the plus press: reset the delay, set the flag, take the first step at once.
            _updateTime = FIRST_UPDATE_TIME;
            _pushingLeftButton = true;
            OnMinusUseSpeedTicketNum();
        }

        /// <summary>
        /// パーティ一覧の－ボタンを押した時
        /// </summary>
        public void OnMinusUseSpeedTicketNum() {
            if (_haveTicketNum == 0) {
                return;
            }
            if (!_pushingLeftButton) {
                return;
            }
            // 枚数減算
            _useTicketNum--;
            // 枚数チェック
            CheckUseSpeedTicketNum();
            // ボタンの状態更新
            RefreshUseButton(_currentPartyIndexes);

            // Uses the same shrinking delay as the plus side: 0.5 s, 0.3 s, then 0.1 s between
            // steps.
            Invoke("OnMinusUseSpeedTicketNum", _updateTime);
            _updateTime -= 0.2f;
            if (MAX_UPDATE_TIME > _updateTime) {
                _updateTime = MAX_UPDATE_TIME;
            }
        }

        /// <summary>
        /// ーボタンを押し終わった時
        /// </summary>
        public void UpMinusUseSpeedTicketNum () {
            // Like the plus release, this cancels the pending step, then clears the flag.
            if (IsInvoking("OnMinusUseSpeedTicketNum")) {
                CancelInvoke ("OnMinusUseSpeedTicketNum");
            }
            _pushingLeftButton = false;
        }

        /// <summary>
        /// 時の巻物使用ボタン
        /// </summary>
        public void OnClickUseSpeedTicket() {
            // The cost shown is required_ap times the count, for example 10 × 5 = 50. The lambda
            // reads _useTicketNum when OK is pressed, not when the window opens.
            SpeedTicketUseInfoWindow speedTicketUseInfoWindow = Instantiate(_speedTicketUseInfoWindowPrefab).GetComponent<SpeedTicketUseInfoWindow>();
            speedTicketUseInfoWindow.Initialize(_areaMasterVO.required_ap * _useTicketNum, () => {
                UseSpeedTicket(_useTicketNum);
            });
            WindowManager.OpenWithModal(speedTicketUseInfoWindow, true);
        }

        /// <summary>
        /// 報酬画面ウィンドウを作る
        /// </summary>
        /// <param name="partyIndexes">Party indexes.</param>
        /// <param name="speedTicketNum">Speed ticket number.</param>
        /// <param name="battleRewardVOs">Battle reward v os.</param>
        private void CreateRewardWindow(List<int> partyIndexes, int speedTicketNum, List<BattleRewardVO> battleRewardVOs) {
            List<PartyVO> partyVOs = new List<PartyVO> ();
            foreach (var index in partyIndexes) {
                // Resolves each chosen index to the party of kind 0 with that index; First throws
                // if an index has no such party.
                var vo = App.core.partyVOs.First(a => a.kind == 0 && a.index == index);
                partyVOs.Add(vo);
            }

            TicketRewardWindow speedTicketRewordWindow = Instantiate(_ticketRewardWindowPrefab).GetComponent<TicketRewardWindow>();
            // The label is the region name, a space and only the last character of the area name.
            string areaName = string.Empty + _areaMasterVO.name.Last();
            var enemyGroupMasterVOs = App.core.enemyGroupMasterVOs.Where(a => _areaMasterVO.enemy_group_codes.Contains(a.Key)).Select(a => a.Value).ToList();
            // If any enemy group of this area has a bonus drop item, the bonus display in the
            // reward window is turned on.
            bool displayAvatarBonus = enemyGroupMasterVOs.Select(a => a.hasBonusDropItem()).Any(flg => true == flg);
            // On close, the owner's result callback runs first, then the use button is
            // re-evaluated with the stored party list.
            speedTicketRewordWindow.Initialize(_regionMasterVO.name + " " + areaName, speedTicketNum, displayAvatarBonus, partyVOs, battleRewardVOs, delegate {
                _resultCallBack();
                RefreshUseButton(_currentPartyIndexes);
            });
            WindowManager.OpenWithModal(speedTicketRewordWindow, true);
        }

        /// <summary>
        /// 時の巻物使用通信
        /// </summary>
        /// <param name="num">Number.</param>
        private void UseSpeedTicket(int num) {
            // Replaces the globally selected parties with this module's kind-0 parties before the
            // request, with party kind set to 0.
            App.core.selectedPartyVOs.Clear();
            App.core.selectedPartyKind = 0;
            foreach (var index in _currentPartyIndexes) {
                var vo = App.core.partyVOs.First(a => a.kind == 0 && a.index == index);
                App.core.selectedPartyVOs.Add(vo);
            }
            App.proxy.battleProxy.UseSpeedTicket(_currentPartyIndexes, _areaMasterVO.code, num, delegate(List<BattleRewardVO> battleRewardVOs) {
                // The reward window opens before the local counts are adjusted below.
                CreateRewardWindow(_currentPartyIndexes, num, battleRewardVOs);
                ItemMasterVO speedTicketMaster = App.core.itemMasters.Where(vo => vo.Value.kind == (int)ItemMasterVO.ITEM_KIND.SPEED_TICKET).FirstOrDefault().Value;
                // The local item count is lowered by the used amount, while the stock shown
                // afterwards still comes from the master's have_num.
                App.core.items.FirstOrDefault(vo => vo.item_code == speedTicketMaster.code).num -= num;
                _haveTicketNum = speedTicketMaster.have_num;
                _speedTicketNum.text = _haveTicketNum.ToString();
                // Resets the count as Initialize does; CheckUseSpeedTicketNum then applies its
                // stock and 50 bound as well.
                _useTicketNum = SpeedTicketCanUseMaxNum();
                if (_useTicketNum > _fristUseSpeedTicketNum) {
                    _useTicketNum = _fristUseSpeedTicketNum;
                }
                _useSpeedTicketNum.text = _useTicketNum.ToString();
                CheckUseSpeedTicketNum();
                // Optional: Initialize may have been passed null for this callback.
                if (_useSpeedTicketCallBack != null) {
                    _useSpeedTicketCallBack();
                }
            });
        }

        /// <summary>
        /// 使用不可ボタンを押した時
        /// </summary>
        public void OnClickCantUseSpeedTicket() {
            string errorMessage = string.Empty;
            bool isDisplayBuyAp = false;
            // Checks run in this order and only the first failure is reported, so with no party
            // selected, entries, stock and AP are not examined.
            if (HasSufficentPartyNum() == false) {
                errorMessage = "討伐隊を1つ以上選択してください\n";
            } else if (HasSufficientCharQuestNum (_useTicketNum) == false) {
                errorMessage = "本日の挑戦回数が上限に達しています\n";
            } else if (_useTicketNum > _haveTicketNum) {
                errorMessage = "退魔の塩が不足しています\n";
            } else if (HasSufficientAP(_useTicketNum) == false) {
                // An AP shortfall opens the AP purchase window instead of a message; closing it
                // re-evaluates the use button.
                isDisplayBuyAp = true;
                BuyApWindow buyApWindow = Instantiate(_buyApWindowPrefab).GetComponent<BuyApWindow>();
                buyApWindow.Initialze(delegate {
                    RefreshUseButton(_currentPartyIndexes);
                });
                WindowManager.OpenWithModal(buyApWindow, true);
            }
            // If none of the checks fails, the message window still opens, with an empty message.
            if (isDisplayBuyAp == false) {
                ConfirmWindow confirmWindow = ConfirmWindow.Build("確認", errorMessage, null, "閉じる");
                WindowManager.OpenWithModal(confirmWindow, true);
            }
        }

        /// <summary>
        /// 時の巻物割合の使用可能最大枚数を導く
        /// </summary>
        /// <returns>The ticket can use max number.</returns>
        private int SpeedTicketCanUseMaxNum() {
            int speedTicketCanUseMaxNum = _haveTicketNum;
            // 所持APで可能な最大数を調べる
            int apMaxNum;
            // A required_ap of 0 or less skips the AP limit, which also avoids dividing by zero.
            // Integer division drops the remainder, so 95 AP at 10 per run allows 9.
            if (_areaMasterVO.required_ap > 0) {
                apMaxNum = App.core.playerVO.ap / _areaMasterVO.required_ap;
                if (speedTicketCanUseMaxNum > apMaxNum) {
                    speedTicketCanUseMaxNum = apMaxNum;
                }
            }
            // Starts equal to the current bound, so a region without an entry adds no limit.
            int charQuestMaxNum = speedTicketCanUseMaxNum;
            // クエスト領域ごとの挑戦数
            if (App.core.playerVO.charRegions.Exists (vo => vo.region_code == _areaMasterVO.region_code)) {
                charQuestMaxNum = App.core.playerVO.charRegions.Where (vo => vo.region_code == _areaMasterVO.region_code).First ().enterable_count;
            }
            if (speedTicketCanUseMaxNum > charQuestMaxNum) {
                speedTicketCanUseMaxNum = charQuestMaxNum;
            }
            // 一度に50回に制限する
            if (speedTicketCanUseMaxNum > _canUseMaxSpeedTicketNum) {
                speedTicketCanUseMaxNum = _canUseMaxSpeedTicketNum;
            }
            // Floored at 1, so the shown count is never 0, even with no stock or AP;
            // CanUseSpeedTicket then decides whether that count can be used.
            if (speedTicketCanUseMaxNum == 0) {
                speedTicketCanUseMaxNum = 1;
            }
            return speedTicketCanUseMaxNum;
        }

        /// <summary>
        /// 時の巻物使用ボタンの状態を更新
        /// </summary>
        /// <param name="partyIndexes">Party indexes.</param>
        public void RefreshUseButton(List<int> partyIndexes) {
            // The snapshot is taken first, so the AP check and the polling in Update compare
            // against the same value.
            _currentAp = App.core.playerVO.ap;
            bool canUseSpeedTicket = CanUseSpeedTicket(partyIndexes);
            _speedTicketUseButton.interactable = canUseSpeedTicket;
            // The blocked button appears exactly when the use button is disabled, which also turns
            // on the polling in Update.
            _speedTicketCantUseButton.gameObject.SetActive (!canUseSpeedTicket);
        }
        #endregion
    }
}
