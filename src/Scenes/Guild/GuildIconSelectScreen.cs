/*
 * Fills the icon list from every master in App.core.keyRingMasterDic and hides the guild tab. On
 * decide, it sends the choice back to the screen returned by GetPreScreen(1). A CreateGuildScreen
 * receives the selection directly, even when it is null. A GuildScreen ignores a null selection;
 * otherwise the icon update is sent through the guild proxy, and the screen is refreshed and
 * reopened only in its callback.
 */
using UnityEngine;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using UniLinq;

namespace Scenes.Guild
{
	public class GuildIconSelectScreen : ScreenBase
	{
		[SerializeField]
		GuildIconListScrollView _scrollView;
		[SerializeField]
		GuildTab _guildTab;

		public void Initialize (string firstSelectPath = "")
		{
			_scrollView.Init (App.core.keyRingMasterDic.Values.ToList (), firstSelectPath);
			_guildTab.SetInActive ();
		}

		public void OnClickDecide ()
		{
			var selectedMaster = _scrollView.selectedKeyRingMaster;
			var screen = ScreenManager.GetPreScreen (1);
			if (screen is CreateGuildScreen) {
				var cs = screen as CreateGuildScreen;
				cs.Initialize (selectedMaster);
				ScreenManager.Open (cs, true, true, true, true);
			} else if (screen is GuildScreen) {
				var gs = screen as GuildScreen;
				var guildId = App.core.playerVO.guild_id;
				if (selectedMaster == null) {
					return;
				}
				App.proxy.guildProxy.UpdateIconImage (guildId, selectedMaster.asset_bundle_keyring_icon_path, () => {
					// The local guildVO gets the same path that was sent, so the reopened screen
					// shows the new icon without a reload.
					var vo = gs.guildVO;
					vo.icon_name = selectedMaster.asset_bundle_keyring_icon_path;
					gs.Initialize (vo);
					ScreenManager.Open (gs, true, false, true, true);
				});
			}
		}
	}
}
