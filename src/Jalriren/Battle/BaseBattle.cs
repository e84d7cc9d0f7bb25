/*
 * Runs the client side of one battle as a state machine that the caller drives by calling
 * OnEnterFrame once per frame and reading the ReturnStatus it returns. Setting _mode resets
 * _modeTime, and each frame the current mode decides whether to wait, tick the units or move to
 * the next mode. The modes run from scene and unit loading, through the sync-all handshake and the
 * main battle loop, to win or loss animations, result loading and exit. Server notices arrive
 * through the public methods: they push unit data into BattleUnitManager units, reposition them
 * and set flags (_syncAllPross, _won, _battleFinished, _battleProxyFinish) that later frames of
 * the state machine read. Outgoing commands go through _realtimeBattleProxy. OnLoadScene must bind
 * the two managers before CreateUnits or most other methods run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalriren.Battle;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.Battle.Unit;
using Jalriren.Battle.UI;
using Jalriren.Proxy;
using Jalriren.Util;
using Jalriren.VO;
using Jalriren.Sound;
using Jalriren.Battle.BattleInfo;
using Jalriren.Effect;
using Jalriren.UI.Com;
using System;
using Scenes.ExpeditionMenu.Battle;

namespace Jalriren.Battle{
	public abstract class BaseBattle {

// ---- public const ----------------
		public const int BATTLE_PLAYERS_POLLING_FIRST_TIME = 2000;
		public const int BATTLE_PLAYERS_POLLING_TIME       = 10000;
		/// <summary>
		/// Timer value of the last player-id poll; InitStateFlag does not reset it or the
		/// first-time flag, so they carry over to a later battle on the same instance.
		/// </summary>
		private	int	battle_players_polling_timer = 0;
		private	bool battle_players_polling_first_time = true;
		
		public const int COMMAND_TIME     = 100*1000;//ミリ秒
		public const int NO_ROT_RES_TIME  = 600*1000;//ミリ秒

        // シンクオール 
        private bool _startPross;
        /// <summary>
        /// Set by SyncAll and cleared by StartSyncAll; SYNC_ALL_WAIT stays until it is true.
        /// _startPross makes sure BattleStartCmd is sent only once per battle.
        /// </summary>
        private bool _syncAllPross = false;
        /// <summary>
        /// True while an auto-target request is outstanding: SetAutoTarget raises it, and SyncAll
        /// or NextAutoTarget lowers it when the server answers.
        /// </summary>
        private bool _setAutoTargetReq = true;
        /// <summary>
        /// Counters for RetrySyncAll: frames since the last sync-all request and how many 150-frame
        /// periods have passed.
        /// </summary>
        private int _syncAllRetry = 0;
        private int _syncAllRetryFrameNum = 0;
        // 戦闘終了
        protected bool _battleFinished = false;

        /// <summary>
        /// Set by BattleResult; LOAD_RESULT_WAIT reads it to pick WON or LOSE, and
        /// BattleProxyFinishCallback copies it into the result VO.
        /// </summary>
        private bool _won = false;
        /// <summary>
        /// Cleared on entering LOAD_RESULT and set by BattleProxyFinishCallback; LOAD_RESULT_WAIT
        /// waits for it.
        /// </summary>
        private bool _battleProxyFinish = false;
        /// <summary>
        /// True when the finish callback found no BattleResultVO; LOAD_RESULT_WAIT then goes to
        /// EXIT instead of returning WON or LOSE.
        /// </summary>
        private bool _resultNone = false;

        // プロパティ
        public bool won{
            get { return this._won; }
        }

        /// <summary>
        /// Only matters after a loss: when true, LOAD_RESULT_WAIT goes through GOTO_HOME instead of
        /// returning LOSE at once.
        /// </summary>
        private bool _reload;

        // モード
        private float _modeTime = 0f; // 秒
        public bool setAutoTargetReq{
            get { return this._setAutoTargetReq; }
        }

        /// <summary>
        /// _modeTime counts seconds since _mode was last assigned, so this caps the wait for unit
        /// animations at 5 seconds per mode.
        /// </summary>
        private bool IsModeTimeOut {
            get { return _modeTime >= 5f; }
        }

        /// <summary>
        /// Extra condition for raid battles only: WON_UNIT_WAIT must last at least 3 seconds even
        /// if every unit finished sooner.
        /// </summary>
        private bool IsOverWaitTimeInRaid {
            get { return _modeTime >= 3f;}
        }

        /// <summary>
        /// Found in the loaded scene by OnLoadScene and null before that; Action and
        /// SetIsOpenScreen check for null, most other methods do not.
        /// </summary>
        protected BattleUnitManager _battleUnitManager;
        protected BattleUIManager _battleUIManager;
        protected GameObject _backGroundField;
        protected BuffIconAsset _buffIconAsset;

        public BattleEffects effects = new BattleEffects();

        /// <summary>
        /// Command channel to the battle server; SetAutoTarget checks it for null, while the other
        /// command methods call it directly.
        /// </summary>
        protected IRealtimeBattleProxy _realtimeBattleProxy;

        /// <summary>
        /// Resets the per-battle handshake and result flags; CreateUnits calls it, so a new battle
        /// does not inherit _won, _battleFinished or the sync-all retry counts.
        /// </summary>
        private void InitStateFlag(){
            _syncAllRetryFrameNum = 0;
            _syncAllRetry = 0;
            _setAutoTargetReq = true;
            _syncAllPross = false;
            _startPross = false;
            _won = false;
            _battleFinished = false;
        }

		// ----------------------------------
				
		protected enum BattleMode {
			/// <summary>
			/// Steps of the OnEnterFrame state machine. A mode whose case is empty, or that has no
			/// case, stays put until code outside the switch assigns _mode (for example OnLoadScene
			/// leaves LOAD_SCENE_WAIT).
			/// </summary>
			NONE,
			LOAD_SCENE_WAIT,
			LOAD_ASSET_BUNDLE_WAIT,
			WAIT_BATTLE_START,
			CREATE_UNIT_WAIT,
			SYNC_ALL_WAIT,
			BATTLE_LOOP,
			WON_UNIT_START_WAIT, // プレイヤーはパーティー数分 勝利アニメーション
			WON_UNIT_WAIT,
			WON_LOOP,
			LOST_UNIT_WAIT,
			LOST,
			LOST_LOOP,
			LOT_RESULT_WAIT,
			LOT,
			LOT_LOOP,
			FINISH,
			FINISH_LOOP,
			LOAD_RESULT,
			LOAD_RESULT_WAIT,
			RESULT,
			RESULT_LOOP,
			EXIT,
			FADE_OUT,
			GOTO_HOME,
			GOTO_HOME_LOOP,
			JOIN_FAILD,
			JOIN_FAILD_WAIT,
			ERROR,
			ERROR_WAIT,
			API_WAIT,
			SOLO_CONTINUE_WAIT, // ソロ用・コンティニュー確認待ち
			SOLO_CONTINUE_YES,  // ソロ用・コンティニュで戦闘続行(Mode.BATTLE_LOOP に移行する)
			SOLO_CONTINUE_NO,   // ソロ用・コンティニュで戦闘やめる(Mode.FINISH に移行する)
		}
		protected BattleMode _mode{
			get{ return this.__mode; }
			// Any assignment, even of the same value, logs and restarts _modeTime, so the 5 s and
			// 3 s timeouts always count from the latest assignment.
			set{
				Debug.Log("mode = " + value);
				this.__mode = value;
				this._modeTime = 0;
			}
		}
		/// <summary>
		/// Backing field; writing it directly skips the log and the _modeTime reset.
		/// </summary>
		protected BattleMode __mode;

        /// <summary>
        /// Result of each OnEnterFrame call: STAY to keep going, CANNOT_PAUSE during the win and
        /// loss animation waits, and WON or LOSE once the battle is over and ExitPross has run.
        /// </summary>
        public enum ReturnStatus{
			STAY,
			CANNOT_PAUSE,
			WON,
			LOSE,
		}

        /// <summary>
        /// When the battle already holds this many parties, BATTLE_LOOP stops polling for player
        /// ids.
        /// </summary>
        private const int MAX_PARTY_NUM = 10; // パーティ編成数
        public const int RESULT_PLAYER_WON  = 1;
        public const int RESULT_PLAYER_LOST = 2;
        public const int RESULT_PLAYER_ERROR = -1;

        /// <summary>
        /// Callbacks held between SortieCmd and SortieCmdResponse. Only one pair is held at a time,
        /// so a second SortieCmd before the response replaces the first pair.
        /// </summary>
        private Action _sortieCmdAcceptCallback;
        private Action<LitJson.JsonData> _sortieCmdRjectCallback;

        private Action _waitCmdAcceptCallback;
        private Action<LitJson.JsonData> _waitCmdRjectCallback;

// -------------------------------------------
// コンストラクタ
		protected BaseBattle(){}
				
		/// <summary>
		/// Teardown run before OnEnterFrame returns WON or LOSE through LOAD_RESULT_WAIT,
		/// GOTO_HOME_LOOP or EXIT. It needs _battleUIManager to be set.
		/// </summary>
		public virtual void ExitPross() {
			effects.Clear();
			SoundManager.Instance.sePlayer.FadeOutAll(1);
            _battleUIManager.panelManager.ReturnAllSwitchedSkill();
        }

		// ================================================
	// 
	// ================================================
		public void BuffNotify(BattleInfo.Buff a_info) {
            // Finds the buffed unit by type and battle index; if no such unit exists, the notice
            // is dropped without a log.
            BattleInfo.Unit actor = a_info.actor;
			int unit_type = actor.unit_type;
			BattleUnitBase battleUnit =
				_battleUnitManager.GetBattleUnit(unit_type,actor.battle_index);
			if (battleUnit != null) {
				battleUnit.BuffNotify(a_info);
				// The unit data is refreshed from the actor after the buff is applied, then the
				// buff's start or end is logged with the ability label.
				battleUnit.SyncUnit(actor,false);
				string unitName = battleUnit.unitVOBase.name;
				string startOrEnd = a_info.start ? "開始" : "終了";
				Debug.Log("BUFF: " + unitName + "が" + ActiveAbilityDef.ability_kind_label(a_info.ability_kind) + startOrEnd);
			}
		}
		
	// ================================================
	// 状態を更新 ------------------------------------
	// ================================================
		public void SyncAll(List<PlayerDetail> a_info) {
			// Applies a full snapshot per player; null entries are skipped, and the target
			// highlight is set only from the local player's entry.
			foreach(PlayerDetail info in a_info) {
				if (info == null) continue;
				if(info.units != null) SyncAllUnits(info.units);
				int player_id = info.player_id;
				if(player_id == Core.App.core.playerVO.id){
					SetTargetButtonSelect(info.target_index);
				}
			}
			Core.App.core.currentBattleVO.FromBattleServerSyncAll(a_info);
			_battleUnitManager.SetPositionUnitPlayer();
			// A sync-all counts as the answer to any pending auto-target request.
			_setAutoTargetReq = false;

			// This unblocks SYNC_ALL_WAIT on the next frame.
			_syncAllPross = true;
			// エネミーのポジションを再設定
			_battleUnitManager.InitPositionUnitEnemy();
		}

		/// <summary>
		/// Routes each unit to the player or enemy list by unit_type; units the manager does not
		/// know are skipped silently. The boss becomes the first enemy whose pos is not -1, e.g.
		/// for [player, enemy pos -1, enemy pos 0] it is the third entry; with no match the boss is
		/// left unchanged.
		/// </summary>
		private void SyncAllUnits(List<BattleInfo.Unit> a_units) {
			foreach(BattleInfo.Unit info in a_units) {
				int unit_type = info.unit_type;
				int battle_index = info.battle_index;
				if (unit_type == BattleInfo.Unit.UNIT_TYPE_PLAYER){
					PlayerBattleUnit battleUnit = _battleUnitManager.GetUnitPlayer(battle_index);
					if(battleUnit != null){
						battleUnit.SyncUnit(info);
					}
				}
				if(unit_type == BattleInfo.Unit.UNIT_TYPE_ENEMY){
					EnemyBattleUnit battleUnit = _battleUnitManager.GetUnitEnemy(battle_index);
					if(battleUnit != null){
						battleUnit.SyncUnit(info,false);
					}
				}
			}
			if(a_units.Count != 0){
				BattleInfo.Unit bossUnit = a_units.FirstOrDefault(u => u.pos != -1 && u.unit_type == BattleInfo.Unit.UNIT_TYPE_ENEMY);
				if(bossUnit != null) {
					_battleUnitManager.SetBossUnit(bossUnit.battle_index);
					_battleUIManager.SyncBoss();
				}
			}
		}
	// =====================
		public void SyncUnit(BattleInfo.Unit a_info) {
			// Unlike SyncAllUnits, an unknown unit here is logged as an error. Enemy positions are
			// recomputed even when a player unit was synced.
			BattleUnitBase battleUnit = null;
			int unit_type = a_info.unit_type;
			int battle_index = a_info.battle_index;
			if (unit_type == BattleInfo.Unit.UNIT_TYPE_PLAYER){
				battleUnit = _battleUnitManager.GetUnitPlayer(battle_index);
			}
			else if(unit_type == BattleInfo.Unit.UNIT_TYPE_ENEMY){
				battleUnit = _battleUnitManager.GetUnitEnemy(battle_index);
			}
			if(battleUnit == null){
				Utils.LogError("[BaseBattle::Syncunit] battleUnit == null, unit_type:" + unit_type + " battle_index:" + battle_index);
				return;
			}
			battleUnit.SyncUnit(a_info);
			_battleUnitManager.InitPositionUnitEnemy();
		}
		
		/// <summary>
		/// Only enemy data is looked up; any other unit_type leaves battleUnit null and takes the
		/// error path.
		/// </summary>
		public void PopEnemy(BattleInfo.Unit a_info) {
			BattleUnitBase battleUnit = null;
			// entroで判定しているのでUnit.UNIT_TYPE_ENEMYのはず
			if (a_info.unit_type == BattleInfo.Unit.UNIT_TYPE_ENEMY){
				battleUnit = _battleUnitManager.GetUnitEnemy(a_info.battle_index);
			}
			if(battleUnit == null){
				Utils.LogError("[BaseBattle::Pop Enemy]");
				return;
			}
			battleUnit.SyncUnit(a_info,false);
			_battleUnitManager.InitPositionUnitEnemy();
		}
		
		//変身する。
		public void MutateEnemy(List<BattleInfo.Unit> units) {
			// Syncs each enemy that changes form and hides any whose real_hp is 0. The boss is
			// then reset to the first unit with pos other than -1; First throws
			// InvalidOperationException if the list has no such unit.
			EnemyBattleUnit battleUnit = null;
			foreach(BattleInfo.Unit a_info in units){
				if (a_info.unit_type == BattleInfo.Unit.UNIT_TYPE_ENEMY){
					battleUnit = _battleUnitManager.GetUnitEnemy(a_info.battle_index);
				}
				if(!battleUnit) continue;
				battleUnit.SyncUnit(a_info,false);
				
				//黒背景を消す処理
				if(a_info.real_hp == 0){
					battleUnit.HideForMutate();
				}
			}
			_battleUnitManager.InitPositionUnitEnemy();
			_battleUnitManager.SetBossUnit(units.First(u => u.pos != -1).battle_index);
			_battleUIManager.SyncBoss();
		}
		
		public void GushEnemy(BattleInfo.Unit unitInfo) {
			EnemyBattleUnit battleUnit = null;
			// entroで判定しているのでUnit.UNIT_TYPE_ENEMYのはず
			if (unitInfo.unit_type != BattleInfo.Unit.UNIT_TYPE_ENEMY) return;
			battleUnit = _battleUnitManager.GetUnitEnemy(unitInfo.battle_index);
			
			if(battleUnit == null){
				Utils.LogError("[BaseBattle#GushEnemy] EnemyUnit not found!");
				return;
			}

			battleUnit.SyncUnit(unitInfo,false);
			// An enemy with pos -1 is synced but kept inactive; only placed enemies become visible
			// and fade in.
			battleUnit.SetObjectActive(battleUnit.enemyUnitVO.pos != -1);

			battleUnit.GushFadeIn();
			_battleUnitManager.InitPositionUnitEnemy();
		}

		/// <summary>
		/// Forwards a barrier-break notice to the enemy with this battle index, or logs an error if
		/// there is none.
		/// </summary>
		public void BreakAbilityBarrier(int battle_index) {
			var enemyUnit = _battleUnitManager.GetUnitEnemy(battle_index);
			if(enemyUnit == null) {
				Utils.LogError("[BaseBattle#BreakAbilityBarrier] EnemyUnit not found!");
				return;
			}

			enemyUnit.BreakAbilityBarrier();
		}

		/// <summary>
		/// A rejected command is only logged; no state or UI changes.
		/// </summary>
		public void CommandFailed(BattleInfo.FailedInfo info) {
			string msg = string.Format("failed: {0} ,cmd: {1}, msg: {2}", info.actor.battle_index, info.rejected_cmd, info.message);
			Utils.Log(msg);
		}

		/// <summary>
		/// The flag is raised before sending so that setAutoTargetReq reports the pending request.
		/// When no proxy exists, nothing is sent and the flag is left as it was.
		/// </summary>
		public void SetAutoTarget(EnemyUnitVO a_enemyUnitVO) {
			if(_realtimeBattleProxy != null){
				_setAutoTargetReq = true;
				_realtimeBattleProxy.BattleSetAutoTargetCmd(a_enemyUnitVO);
			}
		}

		/// <summary>
		/// Server answer to an auto-target request: clears the pending flag and moves the highlight
		/// to the new target.
		/// </summary>
		public void NextAutoTarget(BattleInfo.NextAutoTargetInfo a_info) {
			_setAutoTargetReq = false;
			// ボタン
			SetTargetButtonSelect(a_info.target_index);
		}
		/// <summary>
		/// Every enemy button is first reset, enabled if the enemy is alive and disabled if not,
		/// and all are deselected. Only the enemy at target_index is then highlighted; an unknown
		/// index leaves no button selected.
		/// </summary>
		private void SetTargetButtonSelect(int target_index) {
			// 敵ターゲットボタン
			foreach(EnemyBattleUnit battleUnit in _battleUnitManager.enemyBattleUnitList){
				if(battleUnit.enemyUnitVO.alive){
					battleUnit.SetTargetButtonDisable(false);
				}
				else{
					battleUnit.SetTargetButtonDisable(true);
				}
				battleUnit.SetTargetButtonSelect(false);
			}
			// 光らすやつ
			EnemyBattleUnit unit = _battleUnitManager.GetUnitEnemy(target_index);
			if(unit != null){
				unit.SetTargetButtonSelect(true);
			}
		}

		public void TargetButtonUpdate() {
			foreach(EnemyBattleUnit battleUnit in _battleUnitManager.enemyBattleUnitList){
				battleUnit.TargetButtonUpdate();
			}
		}

		/// <summary>
		/// A notice for an enemy index that is not present returns here without effect.
		/// </summary>
		public void StancePrepare(BattleInfo.StancePrepareInfo a_info) {
			EnemyBattleUnit unit = _battleUnitManager.GetUnitEnemy(a_info.battle_index);
			if(unit == null) {//甲鉄が出てくるかもしれないチェック
				return;
			}
			unit.StancePrepare(a_info);
			List<int> share_index = a_info.share_targets;
			foreach(int player_index in share_index){
				PlayerBattleUnit pBattleUnit = _battleUnitManager.GetUnitPlayer(player_index);
				if(pBattleUnit != null){
				}
			}
		}
		
		/// <summary>
		/// Applies one action notice. If either manager is still null (before OnLoadScene) it
		/// returns silently, and a missing actor or actor unit is logged and dropped.
		/// </summary>
		public virtual void Action(BattleInfo.ActionInfo a_info, bool a_after_battle_recover) {
			// プレイヤー以外もActionInfo渡しているので、Unit以外も対応しました
			BattleInfo.Unit actor = a_info.actor;

			if(_battleUIManager == null || _battleUnitManager == null) {
				return;
			}

			if(actor == null) {
				Debug.unityLogger.LogError("Error", "BaseBattle.Action actor == null");
				return;
			}

			// アクション実行
			BattleUnitBase battleUnit = _battleUnitManager.GetBattleUnit(actor.unit_type,actor.battle_index);
			if(battleUnit == null){
				Debug.unityLogger.LogWarning("Warning", "BaseBattle.Action la_battleUnit == null, unit_type:" + actor.unit_type + "battle_index:" + actor.battle_index);
				return;
			}

			// および対象(ユニットを持たないバトルでは、0～2になる)
			foreach(BattleInfo.Unit info in a_info.targets) {
				BattleUnitBase targetBattleUnit = _battleUnitManager.GetBattleUnit(info.unit_type,info.battle_index);
				// このタイミングで攻撃受けた人の情報を更新している。
				if(targetBattleUnit == null) {
					Debug.unityLogger.LogWarning("Warning", "BaseBattle.Action lt_battleUnit == null, unit_type:" + info.unit_type + "battle_index:" + info.battle_index);
					continue;
				}
				targetBattleUnit.SyncUnit(info, false);
				
				targetBattleUnit.BuffCheck();

				if(info.unit_type == 1 && info.real_hp <= 0) Debug.unityLogger.LogWarning("Warning", "[BaseBattle.Action] " + targetBattleUnit.unitVOBase.name + " is dead");
			}
			// The actor is synced after its targets, then runs its action; for the player's own
			// units the UI is told as well.
			battleUnit.SyncUnit(actor,false);
			battleUnit.Action(a_info, a_after_battle_recover);
			if(battleUnit is OwnBattleUnit){
				_battleUIManager.Action(((OwnBattleUnit)battleUnit).unitVO);
			}
		}
		// ---
		// シンクオール
		// ---
		private void RetrySyncAll() {
			_syncAllRetryFrameNum++;
			if(_syncAllRetryFrameNum >= 150) {
				_syncAllRetryFrameNum = 0;
				_syncAllRetry++;
				if(_syncAllRetry >= 4) {
					// シンクオールできません
					_mode = BattleMode.JOIN_FAILD;
				} else {
					_realtimeBattleProxy.BattleSyncAllCmd();
				}
			}
		}

		// ロードシーンを呼ぶ
		public virtual void LoadScene() {
			_mode = BattleMode.LOAD_SCENE_WAIT;
		}

		/// <summary>
		/// Jumps straight to LOAD_RESULT and skips the win and loss animation modes.
		/// </summary>
		public void StartLoadResult() {
			_mode = BattleMode.LOAD_RESULT;
		}

        /// <summary>
        /// Ignored unless a_fromFaye is true. Time.timeScale goes back to 1 before the end
        /// animations, and _won picks between the win and loss animation paths.
        /// </summary>
        public virtual void BattleResult(bool isWon, bool a_fromFaye ) {
			if(a_fromFaye){
				Time.timeScale = 1;
				if(isWon) {
					_won = true;
					_mode = BattleMode.WON_UNIT_START_WAIT;
				}
				else {
					_won = false;
					_mode = BattleMode.LOST_UNIT_WAIT;
				}
			}
		}

		// ================================================
	// 状態変化(参加とか退出とか)
	// ================================================

		// 全て反映
		public void ChangeMode( List<PlayerDetail> players ){
			// VO反映
			foreach(PlayerDetail info in players){
				Core.App.core.currentBattleVO.FromBattleServerPlayer(info); //currentVOの取得
			}
			
			// ポジションを再設定
			BattlePartyVO.DisableActionInquiry();
			_battleUnitManager.SetPositionUnitPlayer();
			
			// Unit 反映
			foreach(PlayerDetail info in players){
				List<BattleInfo.Unit> units = info.units;
				foreach(BattleInfo.Unit unitInfo in units) { // ターゲットは反映しない
					PlayerBattleUnit battleUnit = _battleUnitManager.GetUnitPlayer(unitInfo.battle_index);
					if(battleUnit != null){
						battleUnit.SyncUnit(unitInfo);
					}
				}
			}
		}


		//　HPHot/HotDot  UnitBaseがちがう
		public void HpHot(BattleInfo.HotDotInfo a_info) {
			_battleUnitManager.HpHot(a_info);
		}
		
		// MPHOT
		public void MpHot(BattleInfo.HotDotInfo a_info) {
			_battleUnitManager.MpHot(a_info);
		}
		
		//　UP_DAMAGE
		public void HpBurst(BattleInfo.HpBurstInfo a_info) {
			_battleUnitManager.HpBurst(a_info);
		}

		// 敵以外効果、DEBUFFも含む
		public void Dot(BattleInfo.HotDotInfo a_info) {
			_battleUnitManager.Dot(a_info);
		}

		/// <summary>幻影デス用の処理</summary>
		public void HasteRecast(BattleInfo.HasteRecastInfo a_info){
			_battleUnitManager.HasteRecast(a_info);
		}


        // --------------------------------------
        // ロードシーン
        private void FadeOutBGM() {
			// Fades out the current battle's BGM over 2 seconds; used when loading results and
			// when going home.
			BGMPlayer bgmPlayer = SoundManager.Instance.bgmPlayer;
			bgmPlayer.FadeOut(Core.App.core.currentBattleVO.bgm_path, 2f);
		}
		
		private void MusicResultWin() {
			SoundManager.Instance.PlayBGM("result_win");
		}
		
		private void MusicResultLose() {
			SoundManager.Instance.PlayBGM("result_lose");
		}

		/// <summary>
		/// Protected so subclasses can start the battle BGM; SOLO_CONTINUE_YES restarts it the same
		/// way.
		/// </summary>
		protected void StartToPlayBGM() {
			SoundManager.Instance.PlayBGM( Core.App.core.currentBattleVO.bgm_path );
		}

		/// <summary>
		/// Replaces the scene's enter-complete handlers with one that disables all backgrounds,
		/// then finds the unit manager, UI manager and field object by name anywhere under the
		/// scene. These fields must be set before CreateUnits or any unit sync runs.
		/// </summary>
		protected virtual void OnLoadScene(SceneControllerBase battleScene){
			battleScene.ClearEventOnEnterComplete();
			battleScene.onEnterComplete += Core.App.sceneLoader.DisableAllBackground;

			// これだけは戦場のものを使う
			_battleUnitManager = battleScene.gameObject.FindDeep("BattleUnitManager").GetComponent<BattleUnitManager>();
			_battleUIManager = battleScene.gameObject.FindDeep("BattleUIManager").GetComponent<BattleUIManager>();
			_backGroundField = battleScene.gameObject.FindDeep("BackgroundField").FindDeep("Field");

			_mode = BattleMode.LOAD_ASSET_BUNDLE_WAIT;
		}


		// 戦場のスケール調整
		private void Fix3DUnitsScale() {
			// Scales the unit layer to a 640-unit design height, e.g. canvas height 800 gives
			// 640/800 = 0.8. With a non-zero safe-area offset, the scale comes from the safe area
			// instead: Screen.height 1000 and safe height 920 (cut by 20 to 900) give windowScale
			// 1000/900 and scale 0.9.
			float FIXED_HEIGHT = 640f;

			RectTransform canvasTrans = (RectTransform)_battleUIManager.FindDeep("ScalerCanvas").transform;

			var canvasHeigth = canvasTrans.sizeDelta.y;
			var scale = FIXED_HEIGHT / canvasHeigth;

			var safeArea = Screen.safeArea;
			
			// 他機種検証してないからiPhoneに特化した調整だぜ。
			if(safeArea.position.magnitude != 0) {
				if(System.Math.Abs(safeArea.height -　Screen.height) > 0.01f) {
					// この処理ないと崖が戦場にめり込んじゃうの。iPhoneの問題が解決すればなくてもいけると思うよ。
					safeArea.height -= 20;
				}
				var windowScale = Screen.height * 1f / safeArea.height;
				scale = 1f / windowScale;
			}

			// 崖がスケールで狭まらないよう移動する
			_backGroundField.GetRectTransform().anchoredPosition = new Vector2(0, (safeArea.position.y / 2f) * FIXED_HEIGHT / safeArea.height);

			//ノッチに合わせるためのスケール
			_battleUnitManager.transform.localScale = new Vector3(scale, scale, scale);

			// Only the field's Y axis is scaled, so its width is kept.
			_backGroundField.transform.localScale = new Vector3(1, scale, 1);
		}
		
		/// <summary>
		/// Needs OnLoadScene first, since it uses both managers and the field. Flags are reset,
		/// units, UI and effects are set up, and the mode moves to CREATE_UNIT_WAIT.
		/// </summary>
		public void CreateUnits() {
			InitStateFlag();
			_battleUnitManager.CreateUnit();
			_battleUIManager.Initialize(BattleAssets.Instance.GetBattleFieldName());
			effects.Load(Core.App.core.currentBattleVO);
			effects.LoadOtherEffect();
			_mode = BattleMode.CREATE_UNIT_WAIT;
			
			Fix3DUnitsScale();
		}

		/// <summary>
		/// The base version only clears the flag, so SYNC_ALL_WAIT waits for a new SyncAll;
		/// overrides can add their own start-up steps.
		/// </summary>
		protected virtual void StartSyncAll() {
			_syncAllPross = false;
		}
		
	// ================================================
	// メインループ
	// ================================================
		public void SetIsOpenScreen(bool flg){
			if(_battleUnitManager != null){
				_battleUnitManager.isOpenScreen = flg;
			}
		}
		
		/// <summary>
		/// Advances the mode timer, refreshes collisions, then runs the current mode's case once.
		/// Cases that return early skip the STAY return at the end.
		/// </summary>
		public ReturnStatus OnEnterFrame() {
			this._modeTime += Time.deltaTime;

			if(_battleUnitManager != null){
				_battleUnitManager.UpdateEnableCollision();
			}
			
			switch(_mode) {
				case BattleMode.LOAD_SCENE_WAIT: {
					
					break;
				}
				case BattleMode.LOAD_ASSET_BUNDLE_WAIT: {
					
					break;
				}
				case BattleMode.WAIT_BATTLE_START: {
					// The owner, or a player rejoining a restarted battle, is already in and goes
					// straight to unit creation; others join once the battle has started.
					if(Core.App.core.currentBattleVO.owner_id == Core.App.core.playerVO.id || Core.App.core.currentRaidBattle.isBattleRestarted) {
						// オーナー なら参加
						// すでに参加処理済み
						_mode = BattleMode.CREATE_UNIT_WAIT;
					} else {
						if(Core.App.core.currentRaidBattle.isBattleStarted){
							Core.App.core.currentRaidBattle.StartBattleJoin();
							_mode = BattleMode.CREATE_UNIT_WAIT;
						}
						else{
							// A non-owner waits at most 30000 timer units for the start command
							// before the join counts as failed.
							long diff = Utils.GetTimer() - Core.App.core.currentRaidBattle.waitingBattleStartCmdTime;
							if(diff > 30000) {
								_mode = BattleMode.JOIN_FAILD;
							}
						}
					}
					break;
				}
				case BattleMode.CREATE_UNIT_WAIT: {
					// Moves on once the manager reports all units created; StartSyncAll runs first
					// so that SYNC_ALL_WAIT starts with the flag cleared.
					if(_battleUnitManager.IsCreatedUnit()){
						StartSyncAll();
						_mode = BattleMode.SYNC_ALL_WAIT;
					}
					break;
				}
				case BattleMode.SYNC_ALL_WAIT: {
					if(Core.App.core.currentBattleVO.battleType == BattleVO.BattleType.RAID) {
						RetrySyncAll();
					}
					if(_syncAllPross){
						// Only the owner, or any player when there is no current raid battle,
						// sends BattleStartCmd, and _startPross limits it to once per battle.
						if((Core.App.core.currentBattleVO.owner_id == Core.App.core.playerVO.id || Core.App.core.currentRaidBattle == null) && !_startPross){
							// オーナー なら開始
							_realtimeBattleProxy.BattleStartCmd();
							_startPross = true;
						}
						_mode = BattleMode.BATTLE_LOOP;
					}
					break;
				}
				case BattleMode.BATTLE_LOOP: {
					// Subclass hook; the base never reports a timeout, while a true result parks
					// the battle in ERROR_WAIT, which this class never leaves.
					if(NoResponse()){
						_mode = BattleMode.ERROR_WAIT;
						break;
					}

					BattleLoop();	

					// 人数が満員ならチェックしない
					if(Core.App.core.currentBattleVO.NumPartys() >= MAX_PARTY_NUM) {
						break;
					}
						
						int timer = Utils.GetTimer();
						int polling_time = (!battle_players_polling_first_time) ?
							BATTLE_PLAYERS_POLLING_TIME : BATTLE_PLAYERS_POLLING_FIRST_TIME;
						// 定期リクエスト
						if(timer - battle_players_polling_timer > polling_time) {
							battle_players_polling_first_time = false;
							battle_players_polling_timer = timer;
							_realtimeBattleProxy.BattlePlayerIdsCmd();
						}

					break;
				}
				// 勝利
				case BattleMode.WON_UNIT_START_WAIT: {
					// Units are ticked and told to prepare to finish every frame. Once all have
					// finished or 5 s have passed, the win music plays and every player unit plays
					// its win, then WON_UNIT_WAIT starts.
					BattleLoop();	
					_battleUnitManager.PrepareUnitFinish();
					if(_battleUnitManager.AllUnitFinish() || this.IsModeTimeOut) {
						MusicResultWin();
						_battleUnitManager.playerBattleUnitList.ForEach((PlayerBattleUnit player) => { player.Won(); });
						_mode = BattleMode.WON_UNIT_WAIT;
					}
					return ReturnStatus.CANNOT_PAUSE;
				}
				case BattleMode.WON_UNIT_WAIT: {
					BattleLoop();	
					if(_battleUnitManager.AllUnitFinish() || this.IsModeTimeOut) {
						// In a raid, both the finish-or-timeout test and the 3 s minimum in this
						// mode must hold, e.g. units finished after 1 s still wait until 3 s.
						if(this is RaidBattle) {
							if(IsOverWaitTimeInRaid) {
								_mode = BattleMode.FINISH;
							}
						} else {
							_mode = BattleMode.FINISH;
						}
					}
					break;
				}
				case BattleMode.WON_LOOP: {
					BattleLoop();	
					break;
				}
				// 負け
				case BattleMode.LOST_UNIT_WAIT: {
					BattleLoop();	
					if(_battleUnitManager.AllUnitFinish() || this.IsModeTimeOut) {
						_mode = BattleMode.LOST;
					}
					return ReturnStatus.CANNOT_PAUSE;
				}
				// Runs for one frame only: it picks the time-up effect if the battle timer ran
				// out, else the loss effect, and plays a voice. The effect's completion callback
				// later moves to LOAD_RESULT while LOST_LOOP keeps units ticking.
				case BattleMode.LOST: {
					MusicResultLose();
					GameObject eff = null;
					if(_battleUIManager.battleTimer.isTimeUp()){
						eff = _battleUIManager.timeupEffectPrefab;
					}
					else{
						eff = _battleUIManager.lostEffectPrefab;
					}
					EffectManager.PlayEffect(eff,delegate(){
						_mode = BattleMode.LOAD_RESULT;
					},false);
					VoiceMasterVO.LoadVoice(5, 0, 0, delegate(VoiceMasterVO voice){
						SoundManager.Instance.PlayVoice(voice.voice_path, -1 );
					}, true);
					_mode = BattleMode.LOST_LOOP;
					break;
				}
				case BattleMode.LOST_LOOP: {
					BattleLoop();	
					break;
				}
				
				// 終了
				case BattleMode.FINISH: {
					BattleLoop();	
					_mode = BattleMode.FINISH_LOOP;
					break;
				}
				case BattleMode.FINISH_LOOP: {
					BattleLoop();	
					// Waits for BattleFinished; SOLO_CONTINUE_YES clears the flag so a continued
					// battle does not fall straight through to results.
					if(_battleFinished) {
						_mode = BattleMode.LOAD_RESULT;
					}
					break;
				}
				
				case BattleMode.LOAD_RESULT: {
					BattleLoop();	
					_mode = BattleMode.LOAD_RESULT_WAIT;
					// The flag is cleared before Finish is called, so a callback that fires during
					// the call is not overwritten.
					_battleProxyFinish = false;
					Core.App.proxy.battleProxy.Finish(BattleProxyFinishCallback);
					FadeOutBGM();
					break;
				}
				case BattleMode.LOAD_RESULT_WAIT: {
					BattleLoop();	
					// After the finish callback: no result goes to EXIT, then FADE_OUT and LOSE; a
					// win returns WON; a loss returns LOSE, or goes through GOTO_HOME first when
					// _reload is set.
					if(_battleProxyFinish){
						UiComBlankModal.Hide();
						if(_resultNone) {
							_mode = BattleMode.EXIT;
						} else {
							if(_won) {
								ExitPross();
								return ReturnStatus.WON;
							} else {
								if(_reload) {
									_mode = BattleMode.GOTO_HOME;
								} else {
									ExitPross();
									return ReturnStatus.LOSE;
								}
							}
						}
					}
					break;
				}

				// ソロコンティニュー確認
				case BattleMode.SOLO_CONTINUE_WAIT: {
					break;
				}
				// Continues a solo battle: the BGM restarts, the blank modal closes and the battle
				// loop resumes.
				case BattleMode.SOLO_CONTINUE_YES: {
					// 再度戦闘処理を走らせる
					SoundManager.Instance.bgmPlayer.StopAll();
					StartToPlayBGM();
					_battleFinished  = false;
					UiComBlankModal.Hide();
					_mode = BattleMode.BATTLE_LOOP;
					break;
				}
				case BattleMode.SOLO_CONTINUE_NO: {
					break;
				}


				// ホームへ
				case BattleMode.GOTO_HOME: {
					FadeOutBGM();
					_mode = BattleMode.GOTO_HOME_LOOP;
					break;
				}
				case BattleMode.GOTO_HOME_LOOP: {
					// Units get one last tick before teardown, and the caller then gets LOSE.
					BattleLoop();
					ExitPross();
					return ReturnStatus.LOSE;
				}

				// リザルトへ
				case BattleMode.RESULT: {
					_mode = BattleMode.FADE_OUT;
					break;
				}
				case BattleMode.RESULT_LOOP: {
					BattleLoop();	
					break;
				}
				case BattleMode.EXIT: {
					Debug.unityLogger.LogWarning("Warning", "mode == BattleMode.EXIT");
					ExitPross();
					_mode = BattleMode.FADE_OUT;
					break;
				}
				case BattleMode.FADE_OUT: {
					// NONE has no case, so later frames return STAY and do nothing.
					_mode = BattleMode.NONE;
					return ReturnStatus.LOSE;
				}
				
				// 参加失敗
				case BattleMode.JOIN_FAILD: {
					// The mode changes before the dialog opens, so it opens only once; its button
					// returns to the title screen.
					_mode = BattleMode.JOIN_FAILD_WAIT;
					// ホームへ
					ConfirmWindow confirm = ConfirmWindow.Build("サーバと切断","サーバとの接続が切れました。 \nタイトル画面に戻ります。",delegate() {
						Core.App.proxy.fayeProxy.ReturnToTitle();
						}, "閉じる");
					WindowManager.OpenWithModal(confirm);
					break;
				}

				case BattleMode.JOIN_FAILD_WAIT: {
					break;
				}
				
				// エラー(ローテNG)
				case BattleMode.ERROR: {
					_mode = BattleMode.ERROR_WAIT;
					break;
				}

				case BattleMode.ERROR_WAIT: {
					break;
				}
				case BattleMode.API_WAIT: {
					break;
				}
			}

			return ReturnStatus.STAY;
		}

		protected virtual bool NoResponse(){
			return false;
		}
		
		//　ボディ情報を受け取り敵中状態になっているかを取得する
		public void ModePsoss(int a_body_info_mode) {
		}
		
		/// <summary>
		/// Ticks every player unit, then every enemy unit, once for this frame.
		/// </summary>
		private void BattleLoop() {
			foreach(BattleUnitBase battleUnit in _battleUnitManager.playerBattleUnitList) {
				battleUnit.onEnterFrame();
			}
			foreach(BattleUnitBase battleUnit in _battleUnitManager.enemyBattleUnitList) {
				battleUnit.onEnterFrame();
			}
		}
			
		// =================================
	// 戦闘終了 --------------------------
	// =================================
		public void BattleProxyFinishCallback() {
			// Set before the null check, so LOAD_RESULT_WAIT moves on even when no result exists.
			_battleProxyFinish = true;
			BattleResultVO vo = Core.App.core.currentBattleVO.battleResultVO;
			if(vo == null) {
				Debug.unityLogger.LogWarning("Warning", "結果がない");
				_resultNone = true;
				return;
			}
			_resultNone = false;
			// Records the client-side win or loss in the server result object.
			vo.won = _won;
		}
		
		public void BattleFinished() {
			// Signal read by FINISH_LOOP to go on to result loading.
			_battleFinished = true;
		}
		// ------
	// 抽選？
	// ------
		public void LotCommand(LitJson.JsonData a_info) {
		}
		//　-------------
		// ヘイト更新
		//　----------------
		public void SyncHate(List<BattleInfo.Unit> units){
			// Copies each enemy's hate_unit_id into its VO, looked up by battle index.
			foreach(BattleInfo.Unit unit in units){
				int battle_index = unit.battle_index;
				EnemyBattleUnit enemyUnit = _battleUnitManager.GetUnitEnemy(battle_index);
				enemyUnit.enemyUnitVO.hate_unit_id = unit.hate_unit_id;
			}
		}
		
		/// <summary>
		/// Stores the answer callbacks, then sends the sortie request; SortieCmdResponse calls one
		/// of them.
		/// </summary>
		public void SortieCmd(Action accpetCallback, Action<LitJson.JsonData> rejectCallback){

			_sortieCmdAcceptCallback = accpetCallback;
			_sortieCmdRjectCallback = rejectCallback;

			_realtimeBattleProxy.BattleSortieCmd();
		}
		
		/// <summary>
		/// Calls the accept or reject callback, passing a_body on reject, then clears both, so a
		/// repeated response does nothing.
		/// </summary>
		public void SortieCmdResponse(bool accept, LitJson.JsonData a_body = null) {
			if(accept){
				if(_sortieCmdAcceptCallback != null){
					_sortieCmdAcceptCallback();
				}
			}else{
				if(_sortieCmdRjectCallback != null){
					_sortieCmdRjectCallback(a_body);
				}
			}

			_sortieCmdAcceptCallback = null;
			_sortieCmdRjectCallback = null;
		}


		/// <summary>
		/// Same pattern as SortieCmd, with its own callback pair, so a wait request and a sortie
		/// request can be pending together.
		/// </summary>
		public void WaitCmd(Action accpetCallback, Action<LitJson.JsonData> rejectCallback){
			
			_waitCmdAcceptCallback = accpetCallback;
			_waitCmdRjectCallback = rejectCallback;
			
			_realtimeBattleProxy.BattleWaitCmd();
		}
		
		/// <summary>
		/// Calls the matching wait callback once, then clears both.
		/// </summary>
		public void WaitCmdResponse(bool accept, LitJson.JsonData a_body = null) {
			if(accept){
				if(_waitCmdAcceptCallback != null){
					_waitCmdAcceptCallback();
				}
			}else{
				if(_waitCmdRjectCallback != null){
					_waitCmdRjectCallback(a_body);
				}
			}
			
			_waitCmdAcceptCallback = null;
			_waitCmdRjectCallback = null;
		}


		public void SetAICmd(bool isSet){
			_realtimeBattleProxy.SetAICmd(isSet);
		}
		
		/// <summary>
		/// Updates the player VO, then syncs each unit through SyncUnit, which logs missing units
		/// and recomputes enemy positions, and finally repositions player units.
		/// </summary>
		public void KnockBack(BattleInfo.PlayerDetail player_info){
			Core.App.core.currentBattleVO.FromBattleServerPlayer(player_info);
			if(player_info.units.Count != 0) {
				foreach(BattleInfo.Unit unitInfo in player_info.units) {
					SyncUnit(unitInfo);
				}
			}
			_battleUnitManager.SetPositionUnitPlayer();
		}

		public void NotifyStamp(Stamp stamp)
		{
			_battleUIManager.NotifyStamp(stamp);
		}

		public void ShowSmokeMsg(string msg){
			// The SmokeText must be on the same GameObject as the UI manager; without it the
			// message is dropped.
			SmokeText smoke = _battleUIManager.GetComponent<SmokeText>();
			if(smoke != null) {
				smoke.Show(msg);
			}
		}

		public void BattleSpeedCmd( bool speed2x )
		{
			_realtimeBattleProxy.BattleSpeedCmd( speed2x );
		}

		public void BattlePauseCmd( bool pause )
		{
			_realtimeBattleProxy.BattlePauseCmd( pause );
		}

		public void StopRepeat(){
			_battleUIManager.StopRepeat();
		}

		// コマンドを受けていたときに切断した場合など
		public void Dispose(){
			// Clears units and UI, for example after a disconnect while a command was pending;
			// both managers must already be set.
			_battleUnitManager.ClearUnit();
			_battleUIManager.Clear();
		}
	}
}
