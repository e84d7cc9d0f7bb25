/*
 * Feeds a list of shikihime entries to the base table view and gives every cell the same width and
 * height, both set in the Inspector with 128 as the default.
 */
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.UI;
using UnityEngine;

namespace Scenes.Event
{
	public class Valentine2019ShikihimeScrollView : TableViewController<ShikihimeMasterVO>
	{
		[SerializeField] private float _cellWidthAtIndex = 128f;
		[SerializeField] private float _cellHeightAtIndex = 128f;
		
		public void Init(List<ShikihimeMasterVO> shikihimeMasterVOs, bool fixPos = true)
		{
			tableData = shikihimeMasterVOs;
			UpdateContents(fixPos);
		}

		protected override float CellWidthAtIndex(int index)
		{
			return _cellWidthAtIndex;
		}

		protected override float CellHeightAtIndex(int index)
		{
			return _cellHeightAtIndex;
		}
	}
}
