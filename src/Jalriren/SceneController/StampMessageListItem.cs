/*
 * List row for a stamp chat message: it shows the sender's name, title, face icon, time and the
 * stamp image. The stamp is looked up by name in the core stamp masters. Tapping the face icon
 * passes the sender to the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI.ListItem;
using Jalriren.VO;
using Scenes.Shared;
using System;

namespace Jalriren.SceneController {
	public class StampMessageListItem : ListItemBase {

		[SerializeField] private Text _playerName;
    [SerializeField] private Text _playerTitle;
    [SerializeField] private StampIcon _stampIcon;
		[SerializeField] private ProfileFaceIcon _faceIcon;
		[SerializeField] private Text _timeText;

		private MessageVO _messageVO;
		private Action _onFixSize;

		Action<PlayerVOBase> _onClickFaceIcon;

		public void Initialize(MessageVO messageVO, Action<PlayerVOBase> onClickFaceIcon)
		{
			// 内容が空のものはスキップ
			if (messageVO.stamp_name == null) { 
				return;
			}

			_messageVO = messageVO;
			_playerName.text = messageVO.playerVOBase.name;
      // The title row is shown only when the sender's title code is in the master dictionary.
      if (MasterVO.Instance.TitleMasterDic.ContainsKey(messageVO.playerVOBase.setting_title_code))
      {
        _playerTitle.text = MasterVO.Instance.TitleMasterDic[messageVO.playerVOBase.setting_title_code].name;
        _playerTitle.transform.parent.gameObject.SetActive(true);
      }
      else
      {
        _playerTitle.transform.parent.gameObject.SetActive(false);
      }
			_timeText.text  = messageVO.display_time;
			// Indexing by stamp name means the name must be a key in stampMasters.
			_stampIcon.Initialize(App.core.stampMasters[ messageVO.stamp_name ], null);
			_faceIcon.SetUnitFaceIcon (messageVO.playerVOBase.favorite_appearance_code);
			_onClickFaceIcon = onClickFaceIcon;

		}

		public void OnClickFaceIcon()
		{
			_onClickFaceIcon(_messageVO.playerVOBase);
		}

	}
}
