/*
 * List row for one conversation: it shows the other player's name, title, face icon, last message
 * and time. Initialize stores the conversation and two callbacks. Tapping the face icon or the
 * last message passes that player to the matching callback, so the parent list decides what each
 * tap does.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI.ListItem;
using Jalriren.VO;
using Jalriren.Core;
using Scenes.Shared;
using System;

namespace Jalriren.SceneController {
	public class OtherPlayerListItem : ListItemBase {

		[SerializeField] private ProfileFaceIcon _profileFaceIcon;
		[SerializeField] private Text _lastMessageText;
		[SerializeField] private Text _playerNameText;
		[SerializeField] private Text _playerTitleText;
		[SerializeField] private Text _timeText;

		ConversationVO _conversationVO;

		Action<PlayerVOBase> _onClickFaceIcon;
		Action<PlayerVOBase> _onClickLastMessage;

		public void Initialize(ConversationVO conversationVO, Action<PlayerVOBase> onClickFaceIcon, Action<PlayerVOBase> onClickLastMessage)
		{
			_conversationVO = conversationVO;
			_onClickFaceIcon = onClickFaceIcon;
			_onClickLastMessage = onClickLastMessage;
			_playerNameText.text = _conversationVO.playerVOBase.name;
      // The title row is shown only when the player's title code is in the master dictionary;
      // otherwise its parent object is hidden.
      if (MasterVO.Instance.TitleMasterDic.ContainsKey(_conversationVO.playerVOBase.setting_title_code))
      {
        _playerTitleText.text = MasterVO.Instance.TitleMasterDic[_conversationVO.playerVOBase.setting_title_code].name;
        _playerTitleText.transform.parent.gameObject.SetActive(true);
      }
      else
      {
        _playerTitleText.transform.parent.gameObject.SetActive(false);
      }
			_lastMessageText.text = _conversationVO.last_message;
			_timeText.text = _conversationVO.display_time;
			_profileFaceIcon.SetUnitFaceIcon(_conversationVO.playerVOBase.favorite_appearance_code);
		}

		public void OnClickFaceIcon()
		{
			_onClickFaceIcon(_conversationVO.playerVOBase);
		}

		public void OnClickLastMessage()
		{
			_onClickLastMessage(_conversationVO.playerVOBase);
		}
	}
}
