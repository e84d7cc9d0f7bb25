/*
 * A table view for katagami items in which every cell has the same width and height, both set in
 * the inspector; Init swaps in the data list and asks the base controller to rebuild its cells.
 */
using Jalriren.UI;
using Jalriren.VO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shop
{
	public class KatagamiListScrollView : TableViewController<ItemVO>
	{
		[SerializeField] float _cellWidthAtIndex = 128;
		[SerializeField] float _cellHeightAtIndex = 128;

		public void Init(List<ItemVO> vos, bool fixPos = true)
		{
			tableData = vos;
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
