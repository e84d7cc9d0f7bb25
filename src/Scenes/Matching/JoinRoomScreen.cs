/*
 * Runs the waiting room a player sees after joining a raid party. Initialize shows the boss,
 * starts server polling, and subscribes to the room's status and player count, while Update counts
 * down the time left. A status change, the timer running out, a lost connection, the app pausing
 * or the cancel button all end in Cancel. Cancel drops the subscriptions and returns to the
 * previous screen with a message. _state stops the timer and the connection error handler once the
 * screen has slept or lost its connection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx
  ;
using UnityEngine;
using UnityEngine.UI;

using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Util;
using Scenes.Shared;
using Jalriren.Sound;

namespace Scenes.Matching
{
  public class JoinRoomScreen : ScreenBase
  {
    /// <summary>
    /// The back action runs the same cancel as the button, and tapping outside does not close this
    /// screen.
    /// </summary>
    public override Action onReturnClick { get { return OnClickCancelButton; } }
    public override bool tapModalToClose { get { return false; } }
    override protected Action onBeforeClose { get { return _stampModule.Dispose; } }

    private MatchingVO _matchingVO;
    
    /// <summary>
    /// Holds the seconds left as given at join time; Update derives the shown countdown from this
    /// value and fStartTime instead of lowering it.
    /// </summary>
    private ReactiveProperty<float> _restTime = new ReactiveProperty<float>(0);
    private IDisposable _pollSubscription;
    private IDisposable _stateSubscription;
    private IDisposable _joinSubscription;
    private State _state = State.NORMAL;
    
    [SerializeField]
    private RequirePlayerLamps _playerLamps;
    [SerializeField]
    private RawImage _difficultyImage;
    [SerializeField]
    private EnemyUnitIcon _enemyUnitIcon;
    [SerializeField]
    private Text _bossNameText;
    [SerializeField]
    private Text _restTimeText;
    [SerializeField]
    private GameObject _raidPlayerListItemPrefab;
    [SerializeField]
    private Transform _raidPlayerListParent;
    [SerializeField]
    private StampModule _stampModule;
    [SerializeField]
    private AvatarBonusInfo _avatarBonusInfo;
    [SerializeField]
    private GameObject _secretRoomIconGO;

    [SerializeField]
    private SEContainer _stampSE;
    [SerializeField]
    private SEContainer _matchingSE;


    private List<RaidPlayerListItem> _createdListItem = new List<RaidPlayerListItem>();

    // タイマーのために使された変数
    float fStartTime;

    bool _displayAvatarBonus;

    // Updateで残り時間とか経過時間とか進める
    void Update()
    {
      if (_state == State.SLEEP || _state == State.UNCONNECTED) return;//スリープもしくは切断状態ならタイマーを止めます
      if (_restTime.Value <= 0) return;//残り時間がないならタイマーを止めます
      
      float passTime;//経過時間で使う変数
      passTime = App.Now.Minute * 60 * 1000 + App.Now.Second * 1000 + App.Now.Millisecond;//現在時刻を取得
      // Time is counted in milliseconds within the hour, so starting at 59:50.000 gives 3590000.
      // At 00:05.000 the value 5000 is smaller, so the start becomes -10000 and 15000 ms have
      // passed.
      if (passTime < fStartTime) { fStartTime -= 3600000; }//リセットタイムを通過したらリセット時間も戻します
      // For example, 300 seconds left and 15 seconds passed gives 285.
      float rest = _restTime.Value - (passTime - fStartTime) / 1000.0f;//残り時間を計算します
      if (rest < 0) rest = 0;//きりの良いゼロにします
      // Zeroing _restTime makes this fire once; after that, the early return above skips every
      // later frame.
      if (_restTime.Value > 0.0f && rest == 0.0f) {//残り時間がゼロになったらパーティ解散です
        _restTime.Value = 0;
        Cancel("時間切れのため、パーティが解散されました", false, false);
      }
      _restTimeText.text = Utils.ConvertSecToTimeString(rest, false, true);//見やすい形式で値を表示します
    }

    // 接続が切断されたら呼ばれるはずのFaye Eventハンドラを処理します。上に書いているタイマーを止めて接続切断メッセージを出します
    void OnConnectionErrorCallback() {
      if (_state == State.SLEEP || _state == State.UNCONNECTED) return;//スリープもしくは切断状態なら接続切断メッセージは出しません
      _state = State.UNCONNECTED;//切断状態になります
      Cancel("通信が切れました", false, false);//仲間集めを中断します
    }

    /// <summary>
    /// Expects App.core.currentMatchingVO to be set already, since its isJoinRoomSceneLoaded flag
    /// is set below.
    /// </summary>
    public void Initialize(MatchingVO matchingVO)
    {

      _matchingVO = matchingVO;
      _state = State.NORMAL;
      
      SetBossInfo ();
      SetPollTimer ();
      
      _displayAvatarBonus = _matchingVO.hasBonusDrop();
      _avatarBonusInfo.gameObject.SetActive(_displayAvatarBonus);
      _secretRoomIconGO.SetActive(matchingVO.secret_key.Length != 0);

      SceneLoader.Instance.QuitOverlay (true);

      _restTime.Value = _matchingVO.left_sec;

      // タイマー関連の変数を保存する
      fStartTime = App.Now.Minute * 60 * 1000 + App.Now.Second * 1000 + App.Now.Millisecond;
      
      // Drops a subscription from an earlier Initialize so that status changes are not handled
      // twice.
      if(_stateSubscription != null)
      {
        _stateSubscription.Dispose();
        _stateSubscription = null;
      }

      _playerLamps.InstantiatePlayerLamps (_matchingVO);

      // Status 5 and 6 close every window and the matching channel, then leave without asking the
      // server to cancel; status 3 only logs, and other values do nothing.
      _stateSubscription = _matchingVO.status.Subscribe(a => {

        if(a == 5) {

          // メニューが開いたままである可能性があるため、全て閉じる
          WindowManager.CloseAllWindow();

          if(App.core.currentMatchingVO != null) {
            
            App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
            App.core.currentMatchingVO = null;
          }

          Cancel("募集が中断されました", true, false);
        }

        if(a == 3) {

          this.MatchBattleJoinStart();

        }

        if(a == 6) {

          // メニューが開いたままである可能性があるため、全て閉じる
          WindowManager.CloseAllWindow();
          
          if(App.core.currentMatchingVO != null) {
            
            App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
            App.core.currentMatchingVO = null;
          }

          Cancel("募集者との接続が切断されました", true, false);
        }
        
      });

      if(_joinSubscription != null) {
        _joinSubscription.Dispose();
        _joinSubscription = null;
      }

      // Run once by hand so the lamps and list show players already present before any count
      // change arrives.
      OnOtherPlayerJoin ();
      SetAvatarBonusInfo();

      _joinSubscription = _matchingVO.raidPlayers.ObserveCountChanged().Subscribe(_ => {
        SetAvatarBonusInfo();
        OnOtherPlayerJoin();
      });

      App.core.currentMatchingVO.isJoinRoomSceneLoaded.Value = true;

      // Replaces any earlier stamp handler; DisposeSubscriptions sets it back to null.
      App.proxy.fayeProxy.onStampReceive = ReceivePlayerStamp;

      _stampModule.Initialize (
        App.core.stampMasters.Values.ToList(),
        (StampMasterVO stampMaster) => { App.proxy.matchingProxy.Stamp(stampMaster.name, null); }
      );
    }

    /// <summary>
    /// Any pause while still connected cancels the room and sets SLEEP, which then stops the timer
    /// and the connection error handler.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
      if (_state == State.UNCONNECTED) return; // スリープ前に接続が切れていたらなにもしない
      if (pauseStatus)
      {
        _state = State.SLEEP;
        Cancel("募集が中断されました", false, true); // スリープしたら必ず仲間集めを中断する
      }
    }
    
    private void SetBossInfo()
    {
      _enemyUnitIcon.SetFaceIcon (_matchingVO.enemyUnitMasterVO);
      _bossNameText.text = _matchingVO.enemyUnitMasterVO.name;

      // The difficulty value is used directly as the icon index.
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
      // Polls the server every matching_poll_interval seconds; AddTo ends the polling when this
      // object is destroyed, and DisposeSubscriptions can end it earlier.
      _pollSubscription = Observable.Interval (TimeSpan.FromSeconds (App.core.gameInfoVO.matching_poll_interval))
        .Subscribe (n => {
        App.proxy.matchingProxy.poll (null, _ => {});
      })
        .AddTo (this);
    }

    private void OnOtherPlayerJoin()
    {
      _matchingSE.PlaySE();

      // Keeps member_count equal to the current list size before the lamps are redrawn from it.
      _matchingVO.member_count = _matchingVO.raidPlayers.Count;
      
      _playerLamps.InstantiatePlayerLamps (_matchingVO);
      UpdateScrollView();
    }

    private void UpdateScrollView()
    {
      ClearScrollView();

      int partyOrder = 0;
      foreach (RaidPlayerVO playerVO in _matchingVO.raidPlayers)
      {
        RaidPlayerListItem item = Instantiate(_raidPlayerListItemPrefab).GetComponent<RaidPlayerListItem>();
        // partyOrder is the player's position in raidPlayers; ReceivePlayerStamp passes it on to
        // place the stamp balloon.
        item.Initialize(playerVO, partyOrder, this._displayAvatarBonus);
        item.transform.SetParent(_raidPlayerListParent, false);
        _createdListItem.Add (item);
        partyOrder++;
      }

    }

    private void ClearScrollView()
    {
      // Destroys every child under the list parent, not only the items this screen created.
      _createdListItem.Clear ();
      foreach (Transform child in _raidPlayerListParent)
        Destroy(child.gameObject);
    }

    /// <summary>
    /// With kick_or_quit true, the screen returns at once with the message. Otherwise it asks the
    /// server to cancel and, on success or failure alike, returns and closes the matching channel.
    /// </summary>
    private void Cancel(string mes, bool kick_or_quit, bool over_suspend)
    {
      // Disposing first stops the status, join and poll callbacks before the screen leaves.
      DisposeSubscriptions();
      _stampModule.Dispose();

      if(kick_or_quit)
      {
        // 退出内容を報告する場合は
        ReturnPreScreen(mes, "確認");
        return;
      }

      Action reutrnWithCloseCh = () => {
        ReturnPreScreen(mes, "確認");

        if(App.core.currentMatchingVO != null) {
          
          App.proxy.fayeProxy.CloseMatchingCh(App.core.currentMatchingVO.id);
          App.core.currentMatchingVO = null;
        }
      };

      App.proxy.matchingProxy.Cancel (reutrnWithCloseCh, _ => {
        reutrnWithCloseCh();
      });
    }

    private void ReturnPreScreen (string mes, string titleMes = "確認") {
      // Picks the earlier screen through ScreenManager's history and opens it before the message
      // window.
      ScreenBase screen = ScreenManager.GetPreScreen (ScreenManager.RecentInHistoryRandomSelectScreen);

      ScreenManager.Open (screen, false, false, true, true);

      ConfirmWindow window = ConfirmWindow.Build (titleMes, mes,null, "閉じる");
      WindowManager.OpenWithModal (window);
    }

    public void OnClickCancelButton()
    {
      Cancel("部屋を抜けました", false, false);
    }

    private void MatchBattleJoinStart()
    {
      Utils.Log ("JoinRoomSceneController.MatchBattleJoinStart()", Utils.LogLevel.INFO);
    }
      

    // Faye Event Hander
    private void ReceivePlayerStamp(int player_id, string stamp_name)
    {
      var item = _createdListItem.FirstOrDefault (a => a.playerVO.id == player_id);
      // Stamps from players without a list item are ignored, with no sound.
      if (item == null) {
        return;
      }

      _stampSE.PlaySE();

      _stampModule.ShowStampBalloon (player_id, stamp_name, item.partyOrder);
    }

    private enum State {
      NORMAL = 1,
      UNCONNECTED = 2,
      SLEEP = 3,
    }

    /// <summary>
    /// Each subscription is disposed and nulled only if present, so a second call skips them. It
    /// also clears the stamp handler and calls EnterOverlay.
    /// </summary>
    private void DisposeSubscriptions()
    {
      if(_stateSubscription != null)
      {
        _stateSubscription.Dispose();
        _stateSubscription = null;
      }

      if(_joinSubscription != null)
      {
        _joinSubscription.Dispose();
        _joinSubscription = null;
      }

      if(_pollSubscription != null)
      {
        _pollSubscription.Dispose();
        _pollSubscription = null;
      }

      _createdListItem.Clear ();

      App.proxy.fayeProxy.onStampReceive = null;

      SceneLoader.Instance.EnterOverlay(true);
      _stampModule.Dispose();
    }
  }
}
