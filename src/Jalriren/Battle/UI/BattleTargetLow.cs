/*
 * Holds an ability and its chosen target, set once in the constructor. TargetSelector builds it,
 * and CastAction casts the target according to the ability's kind.
 */
using Jalriren.VO;

namespace Jalriren.Battle.UI
{
	/// <summary>
	/// 決まった行動の対象（スキルと、その対象ユニット）。
	/// 全体や自パーティが対象のスキルでは対象ユニットはnull。
	/// </summary>
	public class BattleTargetLow
	{
		public ActiveAbilityVO activeAbilityVO { get; private set; }

		public UnitVOBase targetUnitVO { get; private set; }

		public BattleTargetLow(ActiveAbilityVO a_activeAbilityVO, UnitVOBase a_targetUnitVO)
		{
			activeAbilityVO = a_activeAbilityVO;
			targetUnitVO = a_targetUnitVO;
		}
	}
}
