/*
 * Instantiates unit prefabs and attaches the runtime behaviour for player units, own units outside
 * the battle range, and enemy units. The two player-side builders share one prefab, activate the
 * clone, and add their component to the BattleUnit's unitGO child. Enemies instead use a component
 * already on the prefab, with a large or normal prefab picked by size. Every builder calls
 * InitPopNumEmmiter before Initialize.
 */
using Jalriren.Battle.Unit;
using UnityEngine;
using Jalriren.VO;
using Jalriren.Battle;
using Jalriren.Battle.UI;

namespace Scenes.ExpeditionMenu.Battle
{
	public class UnitPrefabAsset : MonoBehaviour {

	    public GameObject prefabBattleUnit;
	    public GameObject prefabEnemyBattleUnit;
	    public GameObject prefabLargeEnemyBattleUnit;

		/// <summary>
		/// バトルユニットを生成
		/// </summary>
		public PlayerBattleUnit BuildPlayerBattleUnit(BattleUnitManager a_battleUnitManager, UnitVO a_unitVO)
	    {
	        GameObject battle_unit_go = Instantiate(prefabBattleUnit);
	        // Activated explicitly because the clone otherwise keeps the prefab's active state.
	        battle_unit_go.SetActive(true);
	        var battle_unit = battle_unit_go.GetComponent<BattleUnit>();
	        var unit_go = battle_unit.unitGO;
	        var unit = unit_go.AddComponent<PlayerBattleUnit>();
	        unit.InitPopNumEmmiter();
	        unit.Initialize(a_battleUnitManager, battle_unit_go, a_unitVO);
	        return unit;
	    }

	    /// <summary>
	    /// バトルユニットを生成（バトル範囲外）
	    /// </summary>
	    public OwnBattleUnit BuildOwnBattleUnit(BattleUnitManager a_battleUnitManager, UnitVO a_unitVO)
	    {
	        GameObject battle_unit_go = Instantiate(prefabBattleUnit);
	        battle_unit_go.SetActive(true);
	        var battle_unit = battle_unit_go.GetComponent<BattleUnit>();
	        var unit_go = battle_unit.unitGO;
	        var unit = unit_go.AddComponent<OwnBattleUnit>();
	        unit.InitPopNumEmmiter();
	        unit.Initialize(a_battleUnitManager, battle_unit_go, a_unitVO);
	        return unit;
	    }

	    public EnemyBattleUnit BuildEnemyBattleUnit(BattleUnitManager a_battleUnitManager, EnemyUnitVO a_enemyUnitVO, bool bigGauge)
	    {
	        // Only the exact string "l" picks the large prefab; any other size, null included,
	        // gets the normal one.
	        GameObject prefab = (a_enemyUnitVO.size == "l") ? prefabLargeEnemyBattleUnit : prefabEnemyBattleUnit;
	        GameObject prefabGo = Instantiate(prefab);
	        var eneUnit = prefabGo.GetComponent<EnemyBattleUnit>();
	        eneUnit.InitPopNumEmmiter();
	        eneUnit.Initialize(a_battleUnitManager, a_enemyUnitVO, bigGauge);
	        // Added to the root after Initialize; only enemy units receive a CameraBillboard here.
	        prefabGo.AddComponent<CameraBillboard>();

	        return eneUnit;
	    }
	}
}
