/*
 * Searches players by name and display ID through guildProxy and lists each result as a row built
 * from a prefab. Each row has an invite button that asks for confirmation and then invites that
 * player to the guild given to Init. Every search clears the previous rows first.
 */
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// Lets a guild admin find players by name or ID and invite them to the guild.
	/// </summary>
	public class SearchPlayerScreen : ScreenBase
	{
		[SerializeField] private InputField _nameInputField;
		[SerializeField] private InputField _displayIdInputField;
		[SerializeField] private Transform _playerListParent;
		[SerializeField] private GameObject _playerListItemPrefab;
		[SerializeField] private GameObject _noPlayerTextGO;

		private GuildVO _guildVO;

		public void Init(GuildVO guildVO)
		{
			_guildVO = guildVO;
			// Clears rows and the no-result text left from an earlier use of the screen.
			_playerListParent.DestroyAllChild();
			_noPlayerTextGO.SetActive(false);
		}

		public void OnClickSearchButton()
		{
			// Both fields are sent as typed, including empty ones, and the reply goes to
			// SetPlayerList.
			App.proxy.guildProxy.SearchPlayers(_nameInputField.text, _displayIdInputField.text, SetPlayerList);
		}

		/// <summary>
		/// One row per player found: face, name, ID, rank and guild, and an invite button.
		/// </summary>
		private void SetPlayerList(List<PlayerVOBase> playerVOs)
		{
			_playerListParent.DestroyAllChild();
			_noPlayerTextGO.SetActive(playerVOs.Count == 0);

			foreach (var playerVO in playerVOs) {
				var item = Instantiate(_playerListItemPrefab, _playerListParent, false);
				item.FindDeep("Name").GetComponent<Text>().text = playerVO.name;
				item.FindDeep("DisplayId").GetComponent<Text>().text = "ID：" + playerVO.display_id;
				item.FindDeep("Rank").GetComponent<Text>().text = "RANK " + playerVO.rank;
				// A guild_id of 0 means no guild, and 未所属 is shown in place of a guild name.
				item.FindDeep("Guild").GetComponent<Text>().text = playerVO.guild_id == 0 ? "未所属" : playerVO.guild_name;
				item.FindDeep("FaceIcon").GetComponent<ProfileFaceIcon>().SetUnitFaceIcon(playerVO.favorite_appearance_code);

				var invitedPlayer = playerVO;
				// Each listener captures its own row's player, so a button always invites the
				// player on its row.
				item.FindDeep("InviteButton").GetComponent<Button>().onClick.AddListener(() => OnClickInviteButton(invitedPlayer));
			}
		}

		private void OnClickInviteButton(PlayerVOBase playerVO)
		{
			var window = YesNoWindow.Build("確認", playerVO.name + "を同盟に招待しますか？", () => {
				// Runs only on yes; the confirmation opens after the invite call calls back.
				App.proxy.guildProxy.InvitePlayer(_guildVO, playerVO.id, guildVO => {
					WindowManager.OpenWithModal(ConfirmWindow.Build("確認", playerVO.name + "を同盟に招待しました", null, "閉じる"), true);
				});
			}, null, "はい", "いいえ");
			WindowManager.OpenWithModal(window);
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
