/*
 * Builds every unit of the current battle from App.core.currentBattleVO and is where others look
 * units up by unit type and battle_index. CreateUnit clears the old units, builds the player units
 * party by party, builds the enemies under enemyUnitsGO and places them by pos. IsCreatedUnit then
 * reports when every unit has finished loading. Server events come in through AttackTargets and
 * the hot, dot, burst and recast handlers, which find the unit, sync it and show numbers and
 * effects. PrepareUnitFinish and AllUnitFinish let the battle wait for units to settle before it
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalriren.Battle.UI;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.ExpeditionMenu.Battle;
using Info = Jalriren.Battle.BattleInfo;

namespace Jalriren.Battle.Unit
{
	/// <summary>
	/// 戦場のユニットを生成して管理する。バトルやユニットはここからユニットを探す。
	/// </summary>
	public class BattleUnitManager : MonoBehaviour
	{
		/// <summary>
		/// 敵の配置位置。EnemyUnitVO.pos（1～6）の順。
		/// </summary>
		public readonly static Vector3[] _enemyPositions = {
			new Vector3(  0.0f, -2.0f, 15.0f),
			new Vector3( -5.0f, -2.0f, 17.0f),
			new Vector3(  5.0f, -2.0f, 17.0f),
			new Vector3( -2.5f, -2.0f, 20.0f),
			new Vector3(  2.5f, -2.0f, 20.0f),
			new Vector3(  0.0f, -2.0f, 23.0f),
		};

		[SerializeField] private UnitPrefabAsset unitPrefabAsset;

		public BattleUIManager uiManager;

		// 敵ユニットの親
		public GameObject enemyUnitsGO;

		// 敵からヘイト1位のユニットへの線の親
		public Transform hateLineManager;

		// ダメージ数字の親
		public Transform damagePopParent;

		public BattleNumAsset battleNumAsset;
		public BuffIconAsset buffIconAsset;
		public EffectPrefabAsset effectPrefabAsset;

		// 画面（メニューやリザルト）を開いているか
		public bool isOpenScreen;

		/// <summary>
		/// Holds the player units of every party, while ownBattleUnitList holds only this player's
		/// party. CreateUnit rebuilds all three lists together and ClearUnit empties them together.
		/// </summary>
		public List<PlayerBattleUnit> playerBattleUnitList = new List<PlayerBattleUnit>();
		public List<OwnBattleUnit> ownBattleUnitList = new List<OwnBattleUnit>();
		public List<EnemyBattleUnit> enemyBattleUnitList = new List<EnemyBattleUnit>();

		/// <summary>
		/// ボス（HPゲージを画面上部に出す敵）
		/// </summary>
		public EnemyBattleUnit bossUnit { get; private set; }

		private bool _created;

		/// <summary>
		/// 今のバトルのユニットを生成する。自分のパーティは OwnBattleUnit になる。
		/// </summary>
		public void CreateUnit()
		{
			// Clearing first keeps a second call from leaving duplicate units in the lists.
			ClearUnit();

			BattleVO battleVO = App.core.currentBattleVO;
			for (int i = 0; i < battleVO.battle_partyVOs.Count; i++)
			{
				BattlePartyVO party = battleVO.battle_partyVOs[i];
				bool own = (party.player_id == App.core.playerVO.id);
				for (int j = 0; j < party.unitVOs.Count; j++)
				{
					UnitVO unitVO = party.unitVOs[j];
					PlayerBattleUnit unit = own ? unitPrefabAsset.BuildOwnBattleUnit(this, unitVO) : unitPrefabAsset.BuildPlayerBattleUnit(this, unitVO);
					// These indexes record the unit's place in battle_partyVOs; for example, the
					// second unit of the third party gets 2 and 1.
					unit.party_index = i;
					unit.party_unit_index = j;
					// The unit's parent, which is the prefab root, is what moves under this
					// manager, and ClearUnit destroys that same parent.
					unit.transform.parent.SetParent(transform, false);
					playerBattleUnitList.Add(unit);
					if (own)
					{
						ownBattleUnitList.Add((OwnBattleUnit)unit);
					}
				}
			}

			foreach (EnemyUnitVO enemyUnitVO in battleVO.enemy_unitVOs)
			{
				EnemyBattleUnit enemy = unitPrefabAsset.BuildEnemyBattleUnit(this, enemyUnitVO, enemyUnitVO.size == "l");
				enemy.transform.SetParent(enemyUnitsGO.transform, false);
				enemyBattleUnitList.Add(enemy);
			}

			InitPositionUnitEnemy();
			_created = true;
		}

		/// <summary>
		/// すべてのユニットのチップの読み込みが済んだか
		/// </summary>
		public bool IsCreatedUnit()
		{
			// Player units count as ready once info is set, and enemies once isInitialized is
			// true, which EnemyBattleUnit sets after its chip asset is in place.
			return _created
				&& playerBattleUnitList.All(unit => unit.info != null)
				&& enemyBattleUnitList.All(unit => unit.isInitialized);
		}

		public void ClearUnit()
		{
			foreach (PlayerBattleUnit unit in playerBattleUnitList)
			{
				// Destroying the parent removes the whole prefab root, not only the object that
				// holds the unit component.
				GameObject battleUnitGO = unit.transform.parent.gameObject;
				unit.Destructor();
				Destroy(battleUnitGO);
			}
			foreach (EnemyBattleUnit unit in enemyBattleUnitList)
			{
				unit.Destructor();
				Destroy(unit.gameObject);
			}
			playerBattleUnitList.Clear();
			ownBattleUnitList.Clear();
			enemyBattleUnitList.Clear();
			// bossUnit is reset too, or it would keep pointing at a destroyed enemy.
			bossUnit = null;
			_created = false;
		}

		public BattleUnitBase GetBattleUnit(int unit_type, int battle_index)
		{
			// A unit_type other than player or enemy gives null, and so does an unknown
			// battle_index.
			if (unit_type == Info.Unit.UNIT_TYPE_PLAYER)
			{
				return GetUnitPlayer(battle_index);
			}
			if (unit_type == Info.Unit.UNIT_TYPE_ENEMY)
			{
				return GetUnitEnemy(battle_index);
			}
			return null;
		}

		public PlayerBattleUnit GetUnitPlayer(int battle_index)
		{
			return playerBattleUnitList.FirstOrDefault(unit => unit.unitVO.battle_index == battle_index);
		}

		public EnemyBattleUnit GetUnitEnemy(int battle_index)
		{
			return enemyBattleUnitList.FirstOrDefault(unit => unit.enemyUnitVO.battle_index == battle_index);
		}

		public void SetBossUnit(int battle_index)
		{
			bossUnit = GetUnitEnemy(battle_index);
		}

		/// <summary>
		/// 出撃中のパーティを前から並べ、入退場を反映する。自分のパーティが手前（0番）。
		/// </summary>
		public void SetPositionUnitPlayer()
		{
			BattleVO battleVO = App.core.currentBattleVO;

			// Copies sort_battle_partyVOs and moves this player's party to the front when it is
			// present. For example, [A, B, Me] becomes [Me, A, B], so the own units take order 0.
			List<BattlePartyVO> orderedParties = new List<BattlePartyVO>(battleVO.sort_battle_partyVOs);
			BattlePartyVO myParty = orderedParties.FirstOrDefault(party => party.player_id == App.core.playerVO.id);
			if (myParty != null)
			{
				orderedParties.Remove(myParty);
				orderedParties.Insert(0, myParty);
			}

			foreach (BattlePartyVO party in battleVO.battle_partyVOs)
			{
				// A party that is missing from the sorted list gets -1 and is treated as on
				// standby.
				int partyOrder = orderedParties.IndexOf(party);
				for (int i = 0; i < party.unitVOs.Count; i++)
				{
					PlayerBattleUnit unit = playerBattleUnitList.FirstOrDefault(u => u.unitVO == party.unitVOs[i]);
					if (unit == null) continue;

					if (partyOrder < 0)
					{
						// 控え
						if (party.knockback)
						{
							unit.KnockbackSet();
						}
						else if (party.changeParty == BattlePartyVO.CHANGE_PARTY_OUT)
						{
							unit.OutSet();
						}
						continue;
					}

					// The last argument is true only when this player's party is at order 0 and
					// has exactly one unit.
					unit.SetInitPosAndScale(partyOrder, i, partyOrder == 0 && party.unitVOs.Count == 1);
					// 出撃してきたパーティと、まだ出ていないユニットは登場させる
					if (party.changeParty == BattlePartyVO.CHANGE_PARTY_IN || !unit.gameObject.activeSelf)
					{
						unit.PlayStartMotion();
					}
				}
				// The change flag is cleared for every party, standby parties included, so an
				// entry or exit plays only once.
				party.changeParty = BattlePartyVO.CHANGE_PARTY_NONE;
			}
		}

		/// <summary>
		/// 敵を配置位置（pos）に置く
		/// </summary>
		public void InitPositionUnitEnemy()
		{
			foreach (EnemyBattleUnit unit in enemyBattleUnitList)
			{
				int pos = unit.enemyUnitVO.pos;
				// A pos outside 1 to 6, including -1, leaves the enemy's position unchanged.
				if (pos < 1 || pos > _enemyPositions.Length) continue;
				unit.transform.localPosition = _enemyPositions[pos - 1];
			}
		}

		/// <summary>
		/// ヘイト1位になっているユニットのID
		/// </summary>
		public List<int> GetHighHateUnitIds()
		{
			// Dead enemies are skipped and repeated IDs removed; for example, three enemies on
			// unit 5 and one on unit 8 give [5, 8].
			return enemyBattleUnitList
				.Where(unit => unit.enemyUnitVO != null && unit.enemyUnitVO.alive)
				.Select(unit => unit.enemyUnitVO.hate_unit_id)
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// 画面を開いている間はユニットをタップできないようにする
		/// </summary>
		public void UpdateEnableCollision()
		{
			TargetManager targetManager = GetComponent<TargetManager>();
			// enabled is written only when it differs from the wanted value, so the component runs
			// exactly while no screen is open.
			if (targetManager.enabled == isOpenScreen)
			{
				targetManager.enabled = !isOpenScreen;
			}
		}

		/// <summary>
		/// アクションの対象にダメージや回復の数字とエフェクトを出す
		/// </summary>
		public void AttackTargets(List<BattleTargetVO> a_targets, bool a_self)
		{
			foreach (BattleTargetVO target in a_targets)
			{
				BattleUnitBase unit = GetBattleUnit(target.unit_type, target.battle_index);
				if (unit == null) continue;

				bool player = (target.unit_type == Info.Unit.UNIT_TYPE_PLAYER);
				string toName = unit.unitVOBase.name;

				// The effect is set before the miss check, so it shows even on a miss.
				if (!string.IsNullOrEmpty(target.effectName))
				{
					unit.SetEffect(target.effectName);
				}

				// A miss plays only the miss effect and shows no HP or MP numbers.
				if (target.miss)
				{
					unit.PlayMissEffect();
					continue;
				}

				switch (target.hp_type)
				{
					case BattleVO.TYPE_MINUS:
						// HP damage passes the whole target so SetDamageNums can read every value,
						// while healing shows one number for each hp_value entry.
						unit.SetDamageNums(target.fromName, toName, target, player, a_self);
						unit.MinusHPEffect();
						break;
					case BattleVO.TYPE_PLUS:
						target.hp_value.ForEach(value => unit.SetRecoveryHpNum(value, target.fromName, toName, target.ability_kind, player));
						unit.PlusHPEffect();
						break;
				}

				// MP is handled apart from HP, so one target can show both, for example HP damage
				// together with MP loss.
				switch (target.mp_type)
				{
					case BattleVO.TYPE_MINUS:
						target.mp_value.ForEach(value => unit.SetDamageNum(value, target.fromName, toName, target.ability_kind, player, 0, 0, false, false, false, false, a_self, false, true));
						unit.MinusMPEffect();
						break;
					case BattleVO.TYPE_PLUS:
						target.mp_value.ForEach(value => unit.SetRecoveryMpNum(value, target.fromName, toName, target.ability_kind, player));
						unit.PlusMPEffect();
						break;
				}
			}
		}

		// HPのホット
		public void HpHot(Info.HotDotInfo a_info)
		{
			BattleUnitBase unit = SyncActor(a_info.actor);
			if (unit == null) return;
			bool player = (a_info.actor.unit_type == Info.Unit.UNIT_TYPE_PLAYER);
			unit.SetRecoveryHpNum(a_info.value, string.Empty, unit.unitVOBase.name, a_info.ability_kind, player);
			unit.AutoRecoveryHPEffect();
			unit.PlusHPEffect();
		}

		// MPのホット
		public void MpHot(Info.HotDotInfo a_info)
		{
			BattleUnitBase unit = SyncActor(a_info.actor);
			if (unit == null) return;
			bool player = (a_info.actor.unit_type == Info.Unit.UNIT_TYPE_PLAYER);
			unit.SetRecoveryMpNum(a_info.value, string.Empty, unit.unitVOBase.name, a_info.ability_kind, player);
			unit.AutoRecoveryMPEffect();
			unit.PlusMPEffect();
		}

		// ドット（毒などの継続ダメージ）
		public void Dot(Info.HotDotInfo a_info)
		{
			BattleUnitBase unit = SyncActor(a_info.actor);
			if (unit == null) return;
			bool player = (a_info.actor.unit_type == Info.Unit.UNIT_TYPE_PLAYER);
			unit.SetDamageNum(a_info.value, string.Empty, unit.unitVOBase.name, a_info.ability_kind, player, 0, 0, false, false, false, false, false, true, false);
			unit.MinusHPEffect();
		}

		// 追撃
		public void HpBurst(Info.HpBurstInfo a_info)
		{
			// The skill word is shown only when the actor is found, and 0 is passed as the ability
			// kind.
			if (SyncActor(a_info.actor) == null) return;
			uiManager.ShowSkillWord(a_info.ability_name, 0, null);
		}

		// リキャスト短縮
		public void HasteRecast(Info.HasteRecastInfo a_info)
		{
			SyncActor(a_info.actor);
		}

		/// <summary>
		/// The hot, dot, burst and recast handlers all rely on this to update the unit before
		/// showing anything. If the unit is missing, it logs a warning and returns null, and the
		/// caller stops there.
		/// </summary>
		private BattleUnitBase SyncActor(Info.Unit actor)
		{
			BattleUnitBase unit = GetBattleUnit(actor.unit_type, actor.battle_index);
			if (unit == null)
			{
				Debug.unityLogger.LogWarning("Warning", "[BattleUnitManager] unit not found, unit_type:" + actor.unit_type + " battle_index:" + actor.battle_index);
				return null;
			}
			unit.SyncUnit(actor, false);
			return unit;
		}

		/// <summary>
		/// 終了前にユニットを止まれる状態にする
		/// </summary>
		public void PrepareUnitFinish()
		{
			playerBattleUnitList.ForEach(unit => unit.PrepareToFinish());
			enemyBattleUnitList.ForEach(unit => unit.PrepareToFinish());
		}

		/// <summary>
		/// すべてのユニットの動きが終わったか
		/// </summary>
		public bool AllUnitFinish()
		{
			// True only when every player and enemy unit reports IsFinish; empty lists count as
			// finished.
			return playerBattleUnitList.All(unit => unit.IsFinish()) && enemyBattleUnitList.All(unit => unit.IsFinish());
		}
	}
}
