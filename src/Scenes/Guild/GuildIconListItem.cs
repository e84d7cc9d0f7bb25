/*
 * A table view cell that shows a guild icon for a key ring master entry with a selection frame,
 * and forwards its clicks and content refreshes to callbacks held in its data object.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;

namespace Scenes.Guild
{
	public class GuildIconListItem : TableViewCell<GuildIconListItemData>
	{
		private GuildIconListItemData _data;
		
		[SerializeField] private GuildIcon _guildIcon;
		[SerializeField] private GameObject _selectedFrameGO;

		public GuildIconListItemData data
		{
			get { return _data; }
		}

		/// <summary>
		/// onUpdate receives the cell after it is drawn, letting the owner track which cell
		/// currently shows which data.
		/// </summary>
		public override void UpdateContent(GuildIconListItemData data)
		{
			this._data = data;

			_guildIcon.Initialize(data.keyRingMaster);
			_selectedFrameGO.SetActive(data.selected);

			if (_data.onUpdate != null) {
				_data.onUpdate(this);
			}
		}

		public void OnClick()
		{
			if (_data.onClick != null) {
				_data.onClick(this);
			}
		}

		/// <summary>
		/// Changes only the frame, leaving data.selected untouched.
		/// </summary>
		public void UpdateSelected(bool selected)
		{
			_selectedFrameGO.SetActive(selected);
		}
	}
	
	public class GuildIconListItemData
	{
		public int dataIndex;
		public KeyRingMasterVO keyRingMaster;
		public Action<GuildIconListItem> onClick;
		public Action<GuildIconListItem> onUpdate;
		public bool selected;
	}
}
