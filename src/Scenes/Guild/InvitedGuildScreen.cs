using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Guild
{
	/// <summary>
	/// Lists the guilds that have invited the player; a guild's detail opens its guild screen,
	/// where the player can join. Other guilds can be looked for from here.
	/// </summary>
	public class InvitedGuildScreen : ScreenBase
	{
		[SerializeField] private GuildScrollView _guildScrollView;
		[SerializeField] private GameObject _searchGuildScreenPrefab;

		public void Initialize(List<GuildVO> invitedGuildVOs)
		{
			_guildScrollView.Init(invitedGuildVOs);
		}

		public void OnClickSearchGuildButton()
		{
			App.proxy.guildProxy.PickRandom(randomGuildVOs => {
				var searchGuildScreen = Instantiate(_searchGuildScreenPrefab).GetComponent<SearchGuildScreen>();
				searchGuildScreen.Init(randomGuildVOs);
				ScreenManager.Open(searchGuildScreen, true, true, true, true);
			});
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
