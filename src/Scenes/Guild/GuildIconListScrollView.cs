/*
 * Turns a list of key ring masters into selectable icon cells and reports which one is chosen.
 * Init builds one data record per master, marking it selected when its icon path equals
 * firstSelectPath, and gives the list to the table base class. Each cell that reports itself
 * through onUpdate is cached by data index. A click then moves the selected flag to the records
 * matching the clicked code and refreshes the highlight of every cached cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.UI;
using Jalriren.VO;
using UniLinq;

namespace Scenes.Guild
{
	public class GuildIconListScrollView : TableViewController<GuildIconListItemData>
	{
		[SerializeField]
		RectTransform _content;
		[SerializeField]
		float _cellWidthAtIndex = 128f;

		[SerializeField]
		float _cellHeightAtIndex = 128f;

		readonly Dictionary<int, GuildIconListItem> _createdListItem = new Dictionary<int, GuildIconListItem> ();

		public KeyRingMasterVO selectedKeyRingMaster {
			get {

				// The first selected record wins; with nothing selected the property returns null.
				var data = tableData.FirstOrDefault (a => a.selected);
				if (data != null)
					return data.keyRingMaster;
				return null;
			}
		}

		public void Init (List<KeyRingMasterVO> vos, string firstSelectPath = "")
		{
			var datas = new List<GuildIconListItemData> ();
			int index = 0;
			foreach (var vo in vos) {
				var data = new GuildIconListItemData ();
				data.keyRingMaster = vo;
				data.onClick = OnClickListItem;
				data.onUpdate = OnUpdateListItem;
				data.selected = firstSelectPath == vo.asset_bundle_keyring_icon_path;
				data.dataIndex = index;
				datas.Add (data);
				++index;
			}
			InitScrollView (datas);
		}

		void InitScrollView (List<GuildIconListItemData> datas)
		{
			tableData = datas;
			UpdateContents (true);

			// When the count is at most constraintCount * raneNum (for example 6 items against 4 *
			// 2 = 8), the content height is zeroed and its width is kept.
			if (datas.Count <= constraintCount * raneNum) {
				_content.sizeDelta = new Vector2 (_content.sizeDelta.x, 0f);
			}
		}

		void OnUpdateListItem (GuildIconListItem listItem)
		{
			// Only the first cell that reports a given data index is stored; later reports for
			// that index are ignored.
			if (!_createdListItem.Keys.Contains (listItem.data.dataIndex))
				_createdListItem.Add (listItem.data.dataIndex, listItem);
		}

		void OnClickListItem (GuildIconListItem listItem)
		{
			// Matching is by code, not by reference, so every record sharing the clicked code
			// becomes selected.
			tableData.ForEach (a => {
				if (a.keyRingMaster.code == listItem.data.keyRingMaster.code)
					a.selected = true;
				else
					a.selected = false;
			});
			foreach (var dic in _createdListItem) {
				// Null entries are skipped, so only live cached cells get their highlight updated.
				if (dic.Value != null)
					dic.Value.UpdateSelected (dic.Value.data.selected);
			}
		}

		protected override float CellWidthAtIndex (int index)
		{
			return _cellWidthAtIndex;
		}

		protected override float CellHeightAtIndex (int index)
		{
			return _cellHeightAtIndex;
		}
	}
}
