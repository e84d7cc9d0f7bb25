using System;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// Tabs between the guild screen, the guild hunt and an event hunt. The tab of the screen shown
	/// cannot be pressed, and the event tab shows only while an event hunt is running.
	/// </summary>
	public class GuildTab : MonoBehaviour
	{
		public enum SCREEN_KIND
		{
			GUILD = 1,
			NORMAL,
			EVENT,
		}

		[SerializeField] private Button _guildButton;
		[SerializeField] private Button _huntButton;
		[SerializeField] private Button _eventHuntButton;

		public void Initialize(int screenKind, Action onClickGuild, Action onClickHunt, Action<int> onClickEventHunt)
		{
			gameObject.SetActive(true);

			SetTab(_guildButton, screenKind != (int)SCREEN_KIND.GUILD, onClickGuild);
			SetTab(_huntButton, screenKind != (int)SCREEN_KIND.NORMAL, onClickHunt);

			var eventHuntingMaster = OpenEventHuntingMaster();
			_eventHuntButton.gameObject.SetActive(eventHuntingMaster != null);
			if (eventHuntingMaster != null) {
				int groupCode = eventHuntingMaster.group_code;
				SetTab(_eventHuntButton, screenKind != (int)SCREEN_KIND.EVENT, onClickEventHunt == null ? (Action)null : () => onClickEventHunt(groupCode));
			}
		}

		/// <summary>
		/// Hides the tabs, for screens of a guild the player is not in or has not made yet.
		/// </summary>
		public void SetInActive()
		{
			gameObject.SetActive(false);
		}

		private void SetTab(Button button, bool interactable, Action onClick)
		{
			button.onClick.RemoveAllListeners();
			button.interactable = interactable && onClick != null;
			if (onClick != null) {
				button.onClick.AddListener(() => onClick());
			}
		}

		/// <summary>
		/// An event hunt is any hunt outside the normal group whose period holds now.
		/// </summary>
		private HuntingMasterVO OpenEventHuntingMaster()
		{
			var now = App.Now;
			return MasterVO.Instance.HuntingMasterVOs.FirstOrDefault(a => a.group_code != HuntingMasterVO.NORMAL_HUNTING_GROUP_CODE && a.beginning_at <= now && now < a.end_at);
		}
	}
}
