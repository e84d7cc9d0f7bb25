/*
 * Turns a finished tap on the screen into the auto-attack target. Update reads the first touch
 * when it ends, FindEnemy picks the nearest targetable enemy on screen, and SelectTarget stores
 * that enemy and tells the current battle. Suspend blocks taps, and
 * BattleUnitManager.UpdateEnableCollision disables the whole component while a screen is open.
 */
using UnityEngine;
using Jalriren.Battle.Unit;
using Jalriren.Core;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// 敵をタップして自動攻撃の対象を決める。戦場のユニット管理（BattleUnitManager）に付く。
	/// </summary>
	public class TargetManager : MonoBehaviour
	{
		const float TAP_RADIUS = 80f;	// 敵の位置からこの距離（画面上）以内のタップでその敵を選ぶ

		private BattleUnitManager _battleUnitManager;
		private bool _suspended;

		/// <summary>
		/// 自動攻撃の対象にしている敵
		/// </summary>
		public BattleUnitBase currentTarget { get; private set; }

		void Awake()
		{
			_battleUnitManager = GetComponent<BattleUnitManager>();
		}

		// 中断中はタップを受け付けない
		public void Suspend()
		{
			_suspended = true;
		}

		public void Resume()
		{
			_suspended = false;
		}

		void Update()
		{
			if (_suspended || Input.touchCount == 0)
			{
				return;
			}
			Touch touch = Input.GetTouch(0);
			if (touch.phase != TouchPhase.Ended)
			{
				return;
			}
			EnemyBattleUnit unit = FindEnemy(touch.position);
			if (unit != null)
			{
				SelectTarget(unit);
			}
		}

		/// <summary>
		/// 敵を自動攻撃の対象にしてサーバーに伝える
		/// </summary>
		public void SelectTarget(EnemyBattleUnit a_unit)
		{
			currentTarget = a_unit;
			App.core.currentBattle.SetAutoTarget(a_unit.enemyUnitVO);
		}

		private EnemyBattleUnit FindEnemy(Vector2 a_screenPosition)
		{
			Camera mainCamera = Camera.main;
			if (mainCamera == null)
			{
				return null;
			}

			EnemyBattleUnit nearest = null;
			// Because the search starts at TAP_RADIUS, an enemy is picked only within 80 screen
			// pixels, and each closer hit tightens the bound. For example, enemies 60 and 30
			// pixels away from the tap give the one at 30.
			float nearestDistance = TAP_RADIUS;
			foreach (EnemyBattleUnit unit in _battleUnitManager.enemyBattleUnitList)
			{
				if (!TargetSelector.IsTargetableEnemy(unit)) continue;
				Vector2 unitPosition = mainCamera.WorldToScreenPoint(unit.transform.position);
				float distance = Vector2.Distance(unitPosition, a_screenPosition);
				if (distance <= nearestDistance)
				{
					nearest = unit;
					nearestDistance = distance;
				}
			}
			return nearest;
		}
	}
}
