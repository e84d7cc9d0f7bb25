/*
 * Picks a target automatically when a skill button is pressed and hands the decided action to the
 * PanelManager found in a parent. Init must run first, to find that PanelManager and hide the
 * skill description. IsTargetableEnemy is the shared rule for which enemies may be aimed at, and
 * BattleTarget and TargetManager use it as well.
 */
using System.Linq;
using UnityEngine;
using Jalriren.Battle.Unit;
using Jalriren.VO;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// スキルの対象を選んで行動を決める。スキルボタンを押すと自動で対象を選ぶ。
	/// </summary>
	public class TargetSelector : MonoBehaviour
	{
		private PanelManager _panelManager;

		// 対象を選ぶ間に出すスキルの説明
		private GameObject _skillInfo;

		public void Init(GameObject a_skillInfo)
		{
			_panelManager = GetComponentInParent<PanelManager>();
			_skillInfo = a_skillInfo;
			_skillInfo.SetActive(false);
		}

		/// <summary>
		/// 自動で選んだ対象に行動を決める。
		/// 敵単体は狙っている敵（いなければボス、次に先頭の敵）、味方単体はHPの割合が一番低い味方、自分は使用者。
		/// </summary>
		public void CastActionToAutoTarget(BattleTarget a_battleTarget, UnitVO a_unitVO)
		{
			// For kind 10, this check also guarantees at least one targetable enemy, so the First
			// call in AutoEnemyTarget finds one.
			if (!a_battleTarget.IsEnable())
			{
				return;
			}

			UnitVOBase target = null;
			// Kinds without a case here leave the target null, and CastAction does not read the
			// target for them.
			switch (a_battleTarget.GetTargetKind())
			{
				case 10:
					EnemyBattleUnit enemy = AutoEnemyTarget();
					target = enemy.enemyUnitVO;
					break;
				case 1:
				case 6:
					target = AutoAllyTarget(a_unitVO);
					break;
				case 4:
					target = a_unitVO;
					break;
			}

			_panelManager.CastAction(new BattleTargetLow(a_battleTarget.activeAbilityVO, target), a_unitVO);
		}

		/// <summary>
		/// 狙える敵か（生きていて戦場に出ている）
		/// </summary>
		public static bool IsTargetableEnemy(EnemyBattleUnit a_unit)
		{
			// A pos of -1 marks an enemy that has not appeared yet; EnemyBattleUnit keeps such
			// enemies hidden from the start.
			return a_unit.enemyUnitVO.alive && a_unit.enemyUnitVO.pos != -1 && a_unit.gameObject.activeSelf;
		}

		private EnemyBattleUnit AutoEnemyTarget()
		{
			BattleUnitManager unitManager = _panelManager.GetUIMnaager().unitManager;

			EnemyBattleUnit current = unitManager.GetComponent<TargetManager>().currentTarget as EnemyBattleUnit;
			if (current != null && IsTargetableEnemy(current))
			{
				return current;
			}
			if (unitManager.bossUnit != null && IsTargetableEnemy(unitManager.bossUnit))
			{
				return unitManager.bossUnit;
			}
			return unitManager.enemyBattleUnitList.First(IsTargetableEnemy);
		}

		private UnitVO AutoAllyTarget(UnitVO a_unitVO)
		{
			BattleUnitManager unitManager = _panelManager.GetUIMnaager().unitManager;

			// Ranks by HP ratio, not by absolute HP: 50/200 (0.25) is chosen over 30/100 (0.3).
			// Dead units and units with zero max HP are dropped, and if none are left the caster
			// is used.
			UnitVO target = unitManager.ownBattleUnitList
				.Select(unit => unit.unitVO)
				.Where(vo => vo.alive && vo.max_hp > 0)
				.OrderBy(vo => (float)vo.real_hp / vo.max_hp)
				.FirstOrDefault();
			return target ?? a_unitVO;
		}
	}
}
