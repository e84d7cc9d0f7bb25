/*
 * Runs a raid battle in the RaidBattle scene. LoadScene marks the owner as already joined, starts
 * the no-response clock and loads the scene asynchronously. OnLoadScene then links the unit and UI
 * managers to each other, loads the effect assets, creates the units and enters WAIT_BATTLE_START.
 * Non-owners come in through TryLoadScene, which opens the battle channel first and does nothing
 * unless _mode is still NONE. Every received event should call UpdateNoResTime, because NoResponse
 * measures the time since the last call.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.Util;

namespace Jalriren.Battle
{
	/// <summary>
	/// レイドバトル（マッチングした仲間と戦う）。シーン「RaidBattle」で戦う。
	/// オーナーは自分で、他のメンバーはシーン読み込み情報（scene_load_info）を受けてシーンを読む。
	/// </summary>
	public class RaidBattle : BaseBattle
	{
		// バトル開始（battle_started）を受けた
		public bool isBattleStarted;
		// 再開したバトル
		public bool isBattleRestarted;
		// バトルに参加済み（それまでバトルチャンネルのイベントは受けない）
		public bool isBattleJoined;

		// バトル開始を待ち始めた時刻（ミリ秒）
		public int waitingBattleStartCmdTime;

		// 最後にイベントを受けた時刻（ミリ秒）
		private int _noResTime;

		public RaidBattle()
		{
			_realtimeBattleProxy = App.proxy.realtimeBattleProxy;
		}

		public override void LoadScene()
		{
			base.LoadScene();

			// オーナーはバトルを作った時点で参加している
			if (App.core.currentBattleVO.owner_id == App.core.playerVO.id)
			{
				isBattleJoined = true;
			}
			// Starting the clock before the scene loads keeps NoResponse from firing before the
			// first event has had time to arrive.
			UpdateNoResTime();
			App.sceneLoader.LoadSceneAsync("RaidBattle", OnLoadScene);
		}

		/// <summary>
		/// オーナー以外がシーンを読む。読み込み済みなら何もしない。
		/// </summary>
		public void TryLoadScene()
		{
			if (_mode != BattleMode.NONE)
			{
				return;
			}
			App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id);
			LoadScene();
		}

		protected override void OnLoadScene(SceneControllerBase battleScene)
		{
			base.OnLoadScene(battleScene);

			_buffIconAsset = ((RaidBattleSceneController)battleScene).GetBuffIconAsset();
			_battleUnitManager.buffIconAsset = _buffIconAsset;
			_battleUnitManager.uiManager = _battleUIManager;
			_battleUIManager.unitManager = _battleUnitManager;

			BattleAssets.Instance.LoadAssetBundle(effects, () =>
			{
				StartToPlayBGM();
				CreateUnits();
				// オーナーの開始を待つ
				waitingBattleStartCmdTime = Utils.GetTimer();
				_mode = BattleMode.WAIT_BATTLE_START;
			});
		}

		/// <summary>
		/// 始まったバトルに参加する
		/// </summary>
		public void StartBattleJoin()
		{
			App.proxy.battleProxy.MatchJoin(() =>
			{
				isBattleJoined = true;
			});
		}

		protected override void StartSyncAll()
		{
			base.StartSyncAll();

			// 状態はプレイヤーのバトルチャンネルに来る
			App.proxy.fayeProxy.OpenPlayerBattleCh()
			.Done(i =>
			{
				// The full-state request is sent only after the player channel has opened, so the
				// reply has a channel to arrive on.
				_realtimeBattleProxy.BattleSyncAllCmd();
			});
		}

		public void UpdateNoResTime()
		{
			_noResTime = Utils.GetTimer();
		}

		protected override bool NoResponse()
		{
			return Utils.GetTimer() - _noResTime > NO_ROT_RES_TIME;
		}

		/// <summary>
		/// 負けてバトルを抜ける。以降バトルチャンネルのイベントは受けない。
		/// </summary>
		public void ExitWithLost()
		{
			isBattleJoined = false;
			App.proxy.fayeProxy.CloseBattleCh();
		}

		// 途中終了（オーナーの退場）
		public void Surrender()
		{
			_mode = BattleMode.API_WAIT;
			ExitPross();
			App.proxy.battleProxy.Surrender();
		}
	}
}
