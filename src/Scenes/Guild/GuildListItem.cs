/*
 * Renders one row of a guild list from the guildVO in its data: icon, name, ID, public or private
 * state, member count, and three optional lines. Each optional line is switched on only when its
 * code field is nonzero, and it then shows the matching sentence field. The data is kept so that
 * the detail button can hand that guildVO to onClickDetailButton.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.Guild
{
	public class GuildListItem : TableViewCell<GuildListItemData>
	{
		[SerializeField]
		GuildIcon _guildIcon;
		[SerializeField]
		Text _displayIdText;
		[SerializeField]
		Text _policyText;
		[SerializeField]
		Text _guildNameText;
		[SerializeField]
		Text _memberText;
		[SerializeField]
		Text _wontedText;
		[SerializeField]
		Text _paceText;
		[SerializeField]
		Text _activeText;

		GuildListItemData _data;

		public override void UpdateContent (GuildListItemData data)
		{
			_data = data;
			_guildIcon.SetGuildIcon (data.guildVO.icon_name);
			_guildNameText.text = data.guildVO.name;
			_displayIdText.text = "ID：" + data.guildVO.display_id;
			// is_private false selects the first label and true selects the second.
			_policyText.text = "状態：" + (!data.guildVO.is_private ? "公開" : "非公開");
			// For example, member_count 12 and max_member_count 30 give "人数：12／30".
			_memberText.text = "人数：" + data.guildVO.member_count + "／" + data.guildVO.max_member_count;
			// A zero value means unset and hides the line; the else branches reactivate it,
			// so a reused cell hidden earlier is shown again.
			if (data.guildVO.recruit_target == 0) {
				_wontedText.gameObject.SetActive (false);
			} else {
				_wontedText.gameObject.SetActive (true);
				_wontedText.text = "募集：" + data.guildVO.recruit_target_sentence;
			}
			if (data.guildVO.active_status == 0) {
				_paceText.gameObject.SetActive (false);
			} else {
				_paceText.gameObject.SetActive (true);
				_paceText.text = "ペース：" + data.guildVO.active_status_sentence;
			}
			if (data.guildVO.active_time == 0) {
				_activeText.gameObject.SetActive (false);
			} else {
				_activeText.gameObject.SetActive (true);
				_activeText.text = "活動：" + data.guildVO.active_time_sentence;
			}
		}

		public void OnClickDetailButton ()
		{
			// UpdateContent must have run first, since _data is only set there; a missing callback
			// makes the click do nothing.
			if (_data.onClickDetailButton != null)
				_data.onClickDetailButton (_data.guildVO);
		}
	}
}
