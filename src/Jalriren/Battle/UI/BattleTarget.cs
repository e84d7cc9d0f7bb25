/*
 * Pairs one active ability with the UI manager, so that a skill button can read its target kind
 * and ask whether the skill can be used right now.
 */
using System.Linq;
using Jalriren.VO;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// スキルボタンの対象の種類（ActiveAbilityDef.kind_target）と、今その対象を選べるか
	/// </summary>
	public class BattleTarget
	{
		private BattleUIManager _battleUIManager;
		private ActiveAbilityVO _activeAbilityVO;

		public ActiveAbilityVO activeAbilityVO { get { return _activeAbilityVO; } }

		public BattleTarget(BattleUIManager a_battleUIManager, ActiveAbilityVO a_activeAbilityVO, UnitVO a_unitVO)
		{
			_battleUIManager = a_battleUIManager;
			_activeAbilityVO = a_activeAbilityVO;
		}

		public int GetTargetKind()
		{
			return _activeAbilityVO.target_kind;
		}

		/// <summary>
		/// 敵が対象のスキルは狙える敵がいる時だけ使える。味方や自分が対象のスキルはいつでも使える。
		/// </summary>
		public bool IsEnable()
		{
			switch (GetTargetKind())
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 6:
				case 7:
					return true;
				case 10:
				case 11:
					// Kinds 10 and 11 need at least one enemy that passes
					// TargetSelector.IsTargetableEnemy. Any kind not listed falls through to
					// false.
					return _battleUIManager.unitManager.enemyBattleUnitList.Any(TargetSelector.IsTargetableEnemy);
			}
			return false;
		}
	}
}
