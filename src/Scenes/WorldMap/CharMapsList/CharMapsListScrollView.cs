/*
 * Shows character regions as a table. Init sorts the given regions, or the player's charRegions
 * when none are given, by the stored region sort settings. It wraps each region in a
 * CharMapListItemVO carrying AddCharMapItemOnClickAction and refreshes the table. That action
 * attaches a button listener that sends the item's region to _onClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq.Expressions;
using Jalriren.VO;
using Jalriren.UI;
using Jalriren.Core;
using Scenes.Shared;

namespace Scenes.WorldMap.CharMapsList
{
	public class CharMapsListScrollView : TableViewController<CharMapListItemVO>
	{
		[SerializeField]
		float _cellWidthAtIndex = 128;

		[SerializeField]
		float _cellHeightAtIndex = 128;

		Action<RegionVO> _onClick;

		public void Init(Action<RegionVO> onClick = null, bool fixPos = true, List<RegionVO> charRegionVOs = null)
		{
			// A null handler leaves the earlier one in place, so no-argument rebuilds keep item
			// clicks working.
			if (onClick != null)
			{
				_onClick = onClick;
			}
			
			List<RegionVO> sortedRegionVOs = new List<RegionVO>();
			if (charRegionVOs != null)
			{
				sortedRegionVOs = RegionSortWindow.GetSortedList(charRegionVOs);
			}
			else
			{
				sortedRegionVOs	= RegionSortWindow.GetSortedList(App.core.playerVO.charRegions);

			}
			
			List<CharMapListItemVO> list = new List<CharMapListItemVO>();
			foreach (var regionVO in sortedRegionVOs)
			{
				var addCharMapItem		= new CharMapListItemVO();
				addCharMapItem.regionVO = regionVO;
				addCharMapItem.addAction = AddCharMapItemOnClickAction;
				list.Add(addCharMapItem);
			}

			tableData = list;
			UpdateContents(fixPos);
		}

		public void SetScrollPos(int unitId, List<CharMapListItemVO> list = null)
		{
			if (list != null)
			{
				tableData = list;
			}

			// Finds the first entry whose region's unit id matches. If none matches, there is no
			// scroll.
			var vo = tableData.Find(a => a.regionVO.unitVO.id == unitId);
			if (vo != null)
			{
				SetScrollPos(vo, true);
			}
		}


		#region event
		public void AddCharMapItemOnClickAction(CharMapListItem charMapListItem)
		{
			charMapListItem.GetComponent<Button>().onClick.AddListener(()=>
			{
				// _onClick is read when the click happens, so a handler set later also applies to
				// cells built earlier.
				_onClick?.Invoke(charMapListItem._charMapUnit._regionVO);
							
			});
        }
        #endregion

        #region UITablePageContoller 抽象

        /// <summary>
        /// Every cell has the same fixed size, whatever its index.
        /// </summary>
        protected override float CellWidthAtIndex(int index)
		{
			return _cellWidthAtIndex;
		}

		protected override float CellHeightAtIndex( int index )
		{
			return _cellHeightAtIndex;
		}
		#endregion
	}
}
