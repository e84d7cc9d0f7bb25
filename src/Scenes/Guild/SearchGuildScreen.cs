using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// Lists guilds to join: first a random pick, then the result of a search by name or ID. A
	/// guild's detail opens its guild screen, and a guild can be founded from here.
	/// </summary>
	public class SearchGuildScreen : ScreenBase
	{
		[SerializeField] private GuildScrollView _guildScrollView;
		[SerializeField] private InputField _nameInputField;
		[SerializeField] private InputField _displayIdInputField;
		[SerializeField] private GameObject _noGuildTextGO;
		[SerializeField] private GameObject _createGuildScreenPrefab;

		public void Init(List<GuildVO> guildVOs)
		{
			_guildScrollView.Init(guildVOs);
			_noGuildTextGO.SetActive(guildVOs.Count == 0);
		}

		public void OnClickSearchButton()
		{
			App.proxy.guildProxy.SearchGuild(_nameInputField.text, _displayIdInputField.text, Init);
		}

		public void OnClickRandomButton()
		{
			App.proxy.guildProxy.PickRandom(Init);
		}

		public void OnClickCreateGuildButton()
		{
			var screen = Instantiate(_createGuildScreenPrefab).GetComponent<CreateGuildScreen>();
			screen.Initialize();
			ScreenManager.Open(screen, true, true, true, true);
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
