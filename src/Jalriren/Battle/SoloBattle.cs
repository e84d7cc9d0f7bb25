/*
 * Runs a solo battle in the SoloBattle scene. LoadScene loads the scene, and OnLoadScene
 * initializes the scene controller, links the unit and UI managers, then loads the effect assets
 * and creates the units. Unlike the raid flow, no waiting mode is set after the units are created.
 * Surrender switches to API_WAIT before it exits and calls the server, and AbortContinue only
 * changes the mode.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;

namespace Jalriren.Battle
{
	/// <summary>
	/// ソロバトル（クエスト、スピードラン、討伐）。シーン「SoloBattle」で戦う。
	/// </summary>
	public class SoloBattle : BaseBattle
	{
		// 出現する敵グループ
		public List<int> enemy_group_codes;

		public SoloBattle()
		{
			_realtimeBattleProxy = App.proxy.realtimeBattleProxy;
		}

		public override void LoadScene()
		{
			base.LoadScene();
			App.sceneLoader.LoadSceneAsync("SoloBattle", OnLoadScene);
		}

		protected override void OnLoadScene(SceneControllerBase battleScene)
		{
			base.OnLoadScene(battleScene);

			SoloBattleScene soloBattleScene = (SoloBattleScene)battleScene;
			soloBattleScene.Initialize();

			_buffIconAsset = soloBattleScene.GetBuffIconAsset();
			_battleUnitManager.buffIconAsset = _buffIconAsset;
			_battleUnitManager.uiManager = _battleUIManager;
			_battleUIManager.unitManager = _battleUnitManager;

			BattleAssets.Instance.LoadAssetBundle(effects, () =>
			{
				StartToPlayBGM();
				CreateUnits();
			});
		}

		protected override void StartSyncAll()
		{
			base.StartSyncAll();

			// 状態はプレイヤーのバトルチャンネルに来る
			App.proxy.fayeProxy.OpenPlayerBattleCh()
			.Done(i =>
			{
				_realtimeBattleProxy.BattleSyncAllCmd();
			});
		}

		// 戦闘棄権（フィールドから帰還）
		public void Surrender()
		{
			_mode = BattleMode.API_WAIT;
			ExitPross();
			App.proxy.battleProxy.Surrender();
		}

		// 全滅後にコンティニューせず戦闘をやめる
		public void AbortContinue()
		{
			_mode = BattleMode.SOLO_CONTINUE_NO;
		}
	}
}
