/*
 * Pairs a guild member with the viewer's permissions and three click callbacks, and draws one
 * member row from that data. Role 1 shows the owner badge and role 2 the admin badge. The viewer's
 * own row gets its own background, and its row button is disabled. The kick and authorize buttons
 * appear only on other members' rows when amIAdmin is true and the member is not role 1. Each
 * click handler passes the member's player_vo to its callback, if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;

namespace Scenes.Guild
{
	public class GuildMemberListItemData
	{
		public GuildMemberVO guildMemberVO;
		/// <summary>
		/// Computed per row by GuildMemberScrollView from the role comparison, so it describes the
		/// viewer's power over this member rather than a global flag.
		/// </summary>
		public bool amIAdmin;
		public Action<PlayerVOBase> onClickListItem;
		public Action<PlayerVOBase> onClickAuthorize;
		public Action<PlayerVOBase> onClickKick;
	}

	public class GuildMemberListItem : TableViewCell<GuildMemberListItemData>
	{
		[SerializeField]
		PlayerInfoAssignment _playerInfo;
		[SerializeField]
		GameObject _myBGGO;
		[SerializeField]
		GameObject _otherBGGO;
		[SerializeField]
		GameObject _kickButtonGO;
		[SerializeField]
		GameObject _authorizeButtonGO;
		[SerializeField]
		GameObject _ownerGO;
		[SerializeField]
		GameObject _adminGO;
		[SerializeField]
		Button _listItemButton;
		
		GuildMemberListItemData _data;

		public override void UpdateContent (GuildMemberListItemData data)
		{
			_data = data;
			_playerInfo.SetData (data.guildMemberVO.player_vo);
			// Identity is by player id against App.core.playerVO, so this row is the viewer's own
			// only when the ids match.
			var amITarget = data.guildMemberVO.player_vo.id == App.core.playerVO.id;
			_myBGGO.SetActive (amITarget);
			_otherBGGO.SetActive (!amITarget);
			_ownerGO.SetActive (data.guildMemberVO.role == 1);
			_adminGO.SetActive (data.guildMemberVO.role == 2);
			// Example: a viewer with amIAdmin true sees kick on a role 2 row but never on a role 1
			// row or on their own row.
			_kickButtonGO.SetActive (!amITarget && data.amIAdmin && data.guildMemberVO.role != 1);
			_authorizeButtonGO.SetActive (!amITarget && data.amIAdmin && data.guildMemberVO.role != 1);
			// Disabling the Button component stops the viewer's own row from raising
			// OnClickListItem.
			_listItemButton.enabled = !amITarget;
		}

		public void OnClickListItem ()
		{
			if (_data.onClickListItem != null)
				_data.onClickListItem (_data.guildMemberVO.player_vo);
		}

		public void OnClickAuthorizeButton ()
		{
			if (_data.onClickAuthorize != null)
				_data.onClickAuthorize (_data.guildMemberVO.player_vo);
		}

		public void OnClickKickButton ()
		{
			if (_data.onClickKick != null)
				_data.onClickKick (_data.guildMemberVO.player_vo);
		}
	}
}
