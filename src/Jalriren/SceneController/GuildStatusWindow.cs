/*
 * Lets a guild admin pick a recruit target, an activity status and an active time from three
 * toggle lists and save them. Initialize seeds each list from the GuildVO and keeps both the VO
 * and the callback. The decide button sends the selected indexes to the guild proxy. Its
 * completion writes those indexes back into that same GuildVO, runs the callback and shows a
 * confirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.UI;

namespace Jalriren.SceneController
{
	public class GuildStatusWindow : WindowBase {

		[SerializeField] private ToggleListManager _recruitTarget;
		[SerializeField] private ToggleListManager _activeStatus;
		[SerializeField] private ToggleListManager _activeTime;

		GuildVO _guildVO;

		System.Action _callback;

		public void Initialize (GuildVO guildVO, System.Action callback) {
			_guildVO = guildVO;

			_recruitTarget.Initialize(guildVO.recruit_target);
			_activeStatus.Initialize(guildVO.active_status);
			_activeTime.Initialize(guildVO.active_time);

			_callback = callback;
        }

		public void OnClickDecideButton () {
			var recruit_target = _recruitTarget.NowSelectIndex;
			var active_status = _activeStatus.NowSelectIndex;
			var active_time = _activeTime.NowSelectIndex;
			// The indexes are read into locals before the request, so the completion writes back
			// exactly the values that were sent.
			App.proxy.guildProxy.UpdateRecruitStatus(_guildVO.id, recruit_target, active_status, active_time, () => {
				_guildVO.recruit_target = recruit_target;
				_guildVO.active_status = active_status;
				_guildVO.active_time = active_time;

				if(_callback != null) {
					_callback();
				}

				var confirmWindow = ConfirmWindow.Build("確認", "募集板を更新しました。");
				WindowManager.OpenWithModal(confirmWindow);

				
			});
		}

		public void OnClickCloseButton () {
			AnimationClose ();
        }

		/// <summary>
		/// After base cleanup the whole window GameObject is destroyed, so each opening needs a
		/// fresh instance; GuildScreen instantiates one per tap.
		/// </summary>
		protected override void Dispose () {
			base.Dispose ();
			Destroy (this.gameObject);
        }
    }
}
