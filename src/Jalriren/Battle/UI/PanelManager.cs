/*
 * Keeps one ActionPanel per party unit and passes cast actions and switch-buff events on to them.
 * Init must run first: it hides every panel, then pairs the i-th panel with the i-th unit ordered
 * by party_index, and shows the panel only when that unit's party_index is 0. CastAction forwards
 * to BattleUIManager and then raises OnCastAction. In raid battles, Update shows a panel marking
 * the party as escaped or destroyed whenever it is out of battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalriren.Core;
using Jalriren.Battle.Unit;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Battle.BattleInfo;

using UnityEngine ;

using Color = UnityEngine.Color ;

// Manages the action panels of the own party
namespace Jalriren.Battle.UI
{
	public class PanelManager : MonoBehaviour
	{
		// attack panels
		public List<ActionPanel> actionPanelList ;

		public GameObject notInBattlePanel ;

		// parent of the panels
		public GameObject panelListGO ;

		// skill button prefab
		public GameObject prefabActionButton ;

		//  battle target selector .
		public TargetSelector targetSelector ;
		
		/// <summary>
		/// Raised after each CastAction has been forwarded; ClearOnCastAction and Dispose remove
		/// every subscriber at once.
		/// </summary>
		public event Action OnCastAction ;

		public void ClearOnCastAction ( )
		{
			OnCastAction = null ;
		}

		// the panel currently in use .
		public ActionPanel currentActionPanel
		{
			get
			{
				// _panelIndex starts at 0; reading this property while the panel at that index is
				// hidden throws instead of returning null.
				ActionPanel actionPanel = actionPanelList [ _panelIndex ] ;
				if ( actionPanel .gameObject .activeSelf )
				{
					return actionPanel ;
				}
				else
				{
					throw new Exception ( "currentActionPanel == null" ) ;
				}
			}
		}

		private BattleUIManager _battleUIManager ;

		private int _panelIndex ;

		public BattleUIManager GetUIMnaager()
		{
			return _battleUIManager ;
		}

		public void Init( List<OwnBattleUnit> a_ownBattleUnitList , BattleUIManager a_battleUIManager )
		{
			_battleUIManager = a_battleUIManager ;

			targetSelector.Init( a_battleUIManager.skillInfo ) ;

			for( int i = 0 ; i < actionPanelList.Count ; i++)
			{
				actionPanelList [ i ] .gameObject .SetActive( false ) ;
			}

			// list sorted by party index .
			var dataList = a_ownBattleUnitList.OrderBy ( a => a.party_index ) .ToList ( ) ;
			// Panels beyond the number of units stay hidden; e.g. with 4 panels and 3 units, panel
			// 3 is skipped.
			for ( int i = 0 ; i < actionPanelList.Count ; i++)
			{
				var panel = actionPanelList [ i ] ;
				if ( i >= dataList.Count )
					continue ;

				var ownBattleUnit = dataList [ i ] ;
				// A unit outside party 0 leaves its matched panel hidden.
				if ( ownBattleUnit.party_index != 0 )
						continue ;

				panel.gameObject .SetActive ( true ) ;
				panel.Init ( _battleUIManager , ownBattleUnit.unitVO ) ;

			}
		}

		public void Dispose ( )
		{
			OnCastAction = null ;

		    _battleUIManager = null ;
		}

		// update by every frame .
		void Update()
		{
			if ( _battleUIManager != null )
			{
				// Acts only when the panel's visibility disagrees with !inBattle, so the Find
				// calls run on a change rather than on every frame.
				if ( notInBattlePanel .activeSelf != ( _battleUIManager.inBattle == false ) &&
					App.core.currentBattleVO != null && App.core.currentBattleVO.battleType == VO.BattleVO.BattleType.RAID )
				{
					// outside the battle, show whether the party escaped or was destroyed .
					notInBattlePanel .SetActive ( _battleUIManager.inBattle == false ) ;
					if ( _battleUIManager .inBattle == false )
					{
						if ( _battleUIManager .isDestruction == false )
						{
							notInBattlePanel.transform .Find ( "Escape" ).gameObject.SetActive( true ) ;
						}
						else
						{
							// isDestruction chooses between the children named Escape and Dead;
							// both are hidden again when the party re-enters battle.
							notInBattlePanel.transform .Find ( "Dead" ).gameObject.SetActive( true ) ;
						}
					}
					else
					{
						notInBattlePanel.transform .Find ( "Escape" ).gameObject.SetActive( false ) ;
						notInBattlePanel.transform .Find ( "Dead" ).gameObject.SetActive( false ) ;
					}
				}
			}
		}

		public void CastAction( BattleTargetLow a_targetLow , UnitVO selectedUnitVO )
		{
			_battleUIManager .CastAction ( a_targetLow , selectedUnitVO ) ;

			if ( OnCastAction != null )
			{
				OnCastAction ( ) ;
			}
		}

		public void Action ( UnitVO unitVO )
		{
			var panel = actionPanelList .FirstOrDefault ( p => p .unitVO == unitVO );
			if ( panel == null )
				return ;
		}

		// a switch buff of the panel's unit has started .
		public void OnStartSwitchBuff(Buff buff)
		{
			// Panels are matched to the buff's actor by battle_index and panels without a unit are
			// skipped; when nothing matches, the event is ignored.
			ActionPanel panel = actionPanelList .FirstOrDefault ( p => p .unitVO != null && p .unitVO .battle_index == buff .actor .battle_index );
			if ( panel == null )
				return ;

			panel.OnStartSwitchBuff ( buff ) ;
		}

		// a switch buff of the panel's unit has ended .
		public void OnEndSwitchBuff(Buff buff)
		{
			ActionPanel panel = actionPanelList .FirstOrDefault ( p => p .unitVO != null && p .unitVO .battle_index == buff .actor .battle_index );
			if ( panel == null )
				return ;

			panel.OnEndSwitchBuff ( buff ) ;
		}

		// return every switched skill .
		public void ReturnAllSwitchedSkill()
		{
			// Every panel in the list is asked, hidden ones included.
			actionPanelList.ForEach( a => a.ReturnAllSwitchedSkill() ) ;
		}
	}
}
