/*
 * Lists guilds in a table view and opens a guild's detail screen when a row is tapped. Init wraps
 * each GuildVO with the tap handler into row data and rebuilds the table. The handler loads full
 * guild details and either opens a GuildScreen or reports that the guild was already disbanded.
 * Every row has the same size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.UI;
using Jalriren.Core;
using Jalriren.SceneController;

namespace Scenes.Guild {
    public class GuildListItemData {
        public GuildVO guildVO;
        public System.Action<GuildVO> onClickDetailButton;
    }

	public class GuildScrollView : TableViewController<GuildListItemData> {
		[SerializeField] private GameObject _guildScreenPrefab;
		/// <summary>
		/// The same row size is returned for every index; inspector values override the defaults of
		/// 90 and 830.
		/// </summary>
		[SerializeField] float _cellHeightAtIndex = 90;
		[SerializeField] float _cellWidthAtIndex = 830;

		public void Init (List<GuildVO> vos) {
			// An empty list produces an empty table.
			var membersListItemData = new List<GuildListItemData> ();
			foreach (var vo in vos){
				var datum = new GuildListItemData ();
				datum.guildVO = vo;
				datum.onClickDetailButton = OnClickGuildListItem;
				membersListItemData.Add (datum);
			}
			tableData = membersListItemData;
			UpdateContents (true);
		}

		/// リストの項目がタップされたらで同盟画面へ
		private void OnClickGuildListItem (GuildVO guildVO) {
			App.proxy.guildProxy.Load(guildVO.id, (detailGuildVO) => {
				if (detailGuildVO.active) {
					var secondGuildScreen = GameObject.Instantiate (_guildScreenPrefab).GetComponent<GuildScreen> ();
					secondGuildScreen.Initialize (detailGuildVO);
					// Initialize has already set the object name to MyGuildScreen or
					// OtherGuildScreen, so any open screen with that name is closed before the new
					// one opens; this call must therefore follow Initialize.
					ScreenManager.CloseScreenByName (secondGuildScreen.name);
					ScreenManager.Open (secondGuildScreen);
				}else {
					var confirmWindow = ConfirmWindow.Build ("確認", "すでに解散済みの同盟です");
					WindowManager.OpenWithModal (confirmWindow);
				}
			});
		}

		protected override float CellHeightAtIndex (int index) {
			return _cellHeightAtIndex;
		}

		protected override float CellWidthAtIndex (int index) {
			return _cellWidthAtIndex;
		}
	}
}
