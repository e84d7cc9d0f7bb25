/*
 * Holds the parts of the battle HUD and connects them to the battle. Initialize must run after the
 * units exist, because the panel and face managers are built from unitManager.ownBattleUnitList;
 * it also starts the timer from the battle's limit_time. Player choices go through CastAction,
 * which picks the server command by the ability's target kind, and through the speed and auto
 * buttons, which flip saved settings and tell the current battle. Update refreshes the boss gauge
 * only while it is shown. Clear stops the timer and disposes the panels, faces and background.
 */
using UnityEngine;
using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Matching;
using Info = Jalriren.Battle.BattleInfo;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// バトル画面のUI（HUD）のまとめ役。スキルパネル、顔アイコン、ボスのHPゲージ、制限時間などを持つ。
	/// </summary>
	public class BattleUIManager : MonoBehaviour
	{
		public PanelManager panelManager;
		public FaceManager faceManager;
		public BossHPGauge bossHPGauge;
		public BackgroundField backgroundField;
		public BattleTimer battleTimer;
		public BattleSkillWord skillWord;
		public StampModule stampModule;

		// 戦場のユニット
		public BattleUnitManager unitManager;

		// UIのキャンバス
		public GameObject canvasGO;

		// 対象を選ぶ間に出すスキルの説明
		public GameObject skillInfo;

		// 自動周回中の表示
		public GameObject autoRepeatGO;

		// 時間切れ・敗北の演出
		public GameObject timeupEffectPrefab;
		public GameObject lostEffectPrefab;

		public TargetManager targetManager
		{
			// Looked up again on every access from the unit manager's GameObject. It needs
			// unitManager to be set and a TargetManager on that same object.
			get { return unitManager.GetComponent<TargetManager>(); }
		}

		/// <summary>
		/// 自分のパーティが出撃中か
		/// </summary>
		public bool inBattle
		{
			get
			{
				BattlePartyVO party = App.core.playerBattlePartyVO;
				// A missing party reads as false instead of throwing.
				return party != null && party.InBattle();
			}
		}

		/// <summary>
		/// 自分のパーティが全滅しているか
		/// </summary>
		public bool isDestruction
		{
			get
			{
				BattlePartyVO party = App.core.playerBattlePartyVO;
				return party != null && party.IsDestruction();
			}
		}

		/// <summary>
		/// ユニットの生成後に呼ぶ
		/// </summary>
		public void Initialize(string battleFieldName)
		{
			backgroundField.Init(battleFieldName);
			panelManager.Init(unitManager.ownBattleUnitList, this);
			faceManager.Initialize(this, unitManager.ownBattleUnitList);
			bossHPGauge.SetHide();
			battleTimer.StartTimer(App.core.currentBattleVO.limit_time);
			autoRepeatGO.SetActive(App.core.currentBattleVO.repeatNum > 0);
			// オートは前のバトルの設定を引き継ぐ
			if (BattleAuto.Instance.is_auto)
			{
				// The AI flag is sent only when auto is on; when auto is off, nothing is sent
				// here.
				App.core.currentBattle.SetAICmd(true);
			}
		}

		void Update()
		{
			if (bossHPGauge.IsShow())
			{
				bossHPGauge.UpdateBossHPGauge();
			}
		}

		/// <summary>
		/// ボスのHPゲージを今のボスに合わせる
		/// </summary>
		public void SyncBoss()
		{
			EnemyBattleUnit boss = unitManager.bossUnit;
			// With no boss, the gauge is hidden rather than left showing the previous boss.
			if (boss == null)
			{
				bossHPGauge.SetHide();
				return;
			}
			bossHPGauge.Init(boss.enemyUnitVO, boss);
		}

		/// <summary>
		/// 自分のユニットが行動した
		/// </summary>
		public void Action(UnitVO unitVO)
		{
			panelManager.Action(unitVO);
			faceManager.Action(unitVO);
		}

		/// <summary>
		/// 行動を決めてサーバーに送る。結果（action）が来るまでそのユニットは行動選択済みになる。
		/// </summary>
		public void CastAction(BattleTargetLow a_targetLow, UnitVO a_unitVO)
		{
			ActiveAbilityVO ability = a_targetLow.activeAbilityVO;
			var fayeProxy = App.proxy.fayeProxy;

			// Kinds 1, 4 and 6 send the one-target command with the target cast to UnitVO, and
			// kind 10 sends the enemy-one command with the target cast to EnemyUnitVO, so
			// targetUnitVO must hold the matching type. Kinds 2, 3, 7 and 11 send group commands
			// that never read the target.
			switch (ability.target_kind)
			{
				case 1:
				case 4:
				case 6:
					fayeProxy.BattleAbilityOneCommandCmd(a_unitVO, (UnitVO)a_targetLow.targetUnitVO, ability);
					break;
				case 2:
					fayeProxy.BattleAbilityPartyAllCommandCmd(a_unitVO, ability);
					break;
				case 3:
				case 7:
					fayeProxy.BattleAbilityPlayerAllCommandCmd(a_unitVO, ability);
					break;
				case 10:
					fayeProxy.BattleAbilityEnemyOneCommandCmd(a_unitVO, (EnemyUnitVO)a_targetLow.targetUnitVO, ability);
					break;
				case 11:
					fayeProxy.BattleAbilityEnemyAllCommandCmd(a_unitVO, ability);
					break;
				default:
					Debug.unityLogger.LogError("Error", "[BattleUIManager.CastAction] target_kind is unknown:" + ability.target_kind);
					// An unknown kind returns before action_inquiry is set, so the unit is not
					// left waiting for a result.
					return;
			}

			a_unitVO.action_inquiry = true;
			faceManager.CastAction(a_unitVO, a_targetLow);
		}

		/// <summary>
		/// スタンプを吹き出しで出す。色は送ったプレイヤーのパーティの順番。
		/// </summary>
		public void NotifyStamp(Info.Stamp stamp)
		{
			// FindIndex gives -1 when the sender has no party in this battle, and that -1 is
			// passed to the balloon unchanged.
			int partyOrder = App.core.currentBattleVO.battle_partyVOs.FindIndex(party => party.player_id == stamp.player_id);
			stampModule.ShowStampBalloon(stamp.player_id, stamp.stamp_name, partyOrder);
		}

		/// <summary>
		/// 画面のキャンバスに技名を出す
		/// </summary>
		public void ShowSkillWord(string a_word, int a_ability_kind, GameObject a_effect)
		{
			skillWord.ShowAndFadeOut(a_word, a_ability_kind, a_effect, false);
		}

		/// <summary>
		/// 倍速ボタン：倍速を切り替えて保存し、サーバーにも知らせる
		/// </summary>
		public void OnClickSpeedButton()
		{
			BattleSpeed speed = BattleSpeed.Instance;
			speed.is_speedx2 = !speed.is_speedx2;
			speed.Save();
			// The speed is applied locally through the time scale as well as saved and sent.
			// Everything driven by Time.deltaTime, such as the ATB gauges, the timer and the
			// fades, then runs twice as fast.
			Time.timeScale = speed.is_speedx2 ? 2f : 1f;
			App.core.currentBattle.BattleSpeedCmd(speed.is_speedx2);
		}

		/// <summary>
		/// オートボタン：自分のユニットの行動をサーバーのAIに任せるかを切り替えて保存する
		/// </summary>
		public void OnClickAutoButton()
		{
			BattleAuto auto = BattleAuto.Instance;
			auto.is_auto = !auto.is_auto;
			auto.Save();
			App.core.currentBattle.SetAICmd(auto.is_auto);
		}

		/// <summary>
		/// 自動周回をやめる（このバトルで終わり）
		/// </summary>
		public void StopRepeat()
		{
			// Zeroing both counts makes this battle the last one, and the repeat indicator is
			// hidden.
			App.core.currentBattleVO.repeatNum = App.core.currentBattleVO.currntRepeatNum = 0;
			autoRepeatGO.SetActive(false);
		}

		public void Clear()
		{
			battleTimer.StopTimer();
			bossHPGauge.SetHide();
			panelManager.Dispose();
			faceManager.Dispose();
			backgroundField.Dispose();
		}
	}
}
