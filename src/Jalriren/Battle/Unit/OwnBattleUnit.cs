/*
 * Runs the base setup first, then gives the unit its own BattleATB built from the same UnitVO, so
 * the gauge is created after base initialization.
 */
using Jalriren.VO;
using UnityEngine;

namespace Jalriren.Battle.Unit
{
    /// <summary>
    /// 自分のパーティのユニット。スキルパネルと顔アイコンの元になり、行動ゲージ（ATB）を持つ。
    /// </summary>
    public class OwnBattleUnit : PlayerBattleUnit
    {
        public override void Initialize(BattleUnitManager a_battleUnitManager, GameObject a_parentGO, UnitVO a_unitVO)
        {
            base.Initialize(a_battleUnitManager, a_parentGO, a_unitVO);

            battleATB = new BattleATB(a_unitVO);
        }
    }
}
