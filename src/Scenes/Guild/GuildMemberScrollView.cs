/*
 * Builds member rows for the guild list. InitActions stores three callbacks, and each UpdateScroll
 * copies them into every new data record, so InitActions must run first. amIAdmin is set when the
 * member's role number is greater than the viewer's. The data replaces the table's contents, and
 * every row uses the same height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Core;
using UniLinq;

namespace Scenes.Guild
{
	public class GuildMemberScrollView : TableViewController<GuildMemberListItemData>
	{
		Action<PlayerVOBase> _onClickAuthorize;
		Action<PlayerVOBase> _onClickKick;
		Action<PlayerVOBase> _onClickListItem;

		[SerializeField]
		float _cellHeightAtIndex = 72f;

		public void InitActions (Action<PlayerVOBase> onClickListItem, Action<PlayerVOBase> onClickAuthorize, Action<PlayerVOBase> onClickKick)
		{
			_onClickAuthorize = onClickAuthorize;
			_onClickKick = onClickKick;
			_onClickListItem = onClickListItem;
		}

		public void UpdateScroll (List<GuildMemberVO> vos)
		{
			var datas = new List<GuildMemberListItemData> ();
			// Finds the viewer by player id; when the viewer is not in the list, every row keeps
			// amIAdmin false.
			var myGuildMemberVO = vos.FirstOrDefault (a => a.player_vo.id == App.core.playerVO.id);
			foreach (var vo in vos) {
				var data = new GuildMemberListItemData ();
				data.guildMemberVO = vo;
				data.onClickAuthorize = _onClickAuthorize;
				data.onClickKick = _onClickKick;
				data.onClickListItem = _onClickListItem;
				data.amIAdmin = false;
				if (myGuildMemberVO != null) {
					// Example: viewer role 1 and member role 2 give true; two role 2 members give
					// false, as does the viewer's own row.
					data.amIAdmin = vo.role > myGuildMemberVO.role;
				}
				datas.Add (data);
			}
			tableData = datas;
			UpdateContents (true);
		}

		protected override float CellHeightAtIndex (int index)
		{
			return _cellHeightAtIndex;
		}
	}
}
