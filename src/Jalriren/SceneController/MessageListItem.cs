/*
 * List row for a text chat message: it shows the sender's name, title, face icon, time and message
 * text. It sizes its speech-bubble frame and itself to fit the text. Initialize fills the row and
 * stores a face-tap callback that receives the sender. Update repeats the same sizing every frame,
 * so the row follows any later change in the text's preferred height.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.UI.ListItem;
using Jalriren.VO;
using Scenes.Shared;
using System;

namespace Jalriren.SceneController {
	public class MessageListItem : ListItemBase {
		[SerializeField] private RectTransform _serifRT;
		[SerializeField] private Text _contentText;
		[SerializeField] private Text _playerName;
		[SerializeField] private Text _playerTitle;
		[SerializeField] private ProfileFaceIcon _faceIcon;
		[SerializeField] private Text _timeText;

		/// <summary>
		/// Extra height added around the bubble before it is compared with the face icon height.
		/// </summary>
		const float FRAME_PADDING = 28f;

		private MessageVO _messageVO;
		private float _padding;

		Action<PlayerVOBase> _onClickFaceIcon;

		public void Initialize(MessageVO messageVO, Action<PlayerVOBase> onClickFaceIcon)
		{
			// 内容が空のものはスキップ
			if (messageVO.content.Length == 0) return;

			_messageVO = messageVO;
			_contentText.text = messageVO.content;
      _playerName.text = messageVO.playerVOBase.name;
      // The title row is shown only when the sender's title code exists in the master dictionary;
      // otherwise its parent object is hidden.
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
			_faceIcon.SetUnitFaceIcon (messageVO.playerVOBase.favorite_appearance_code);
			_onClickFaceIcon = onClickFaceIcon;

			VerticalLayoutGroup p = _serifRT.GetComponent<VerticalLayoutGroup>();
			// Only vertical padding counts, because only the bubble's height is adjusted.
			_padding = p.padding.top + p.padding.bottom;

			_serifRT.sizeDelta = new Vector2 (_serifRT.sizeDelta.x, _contentText.preferredHeight + _padding);
			float faceIconHight = (_faceIcon.transform as RectTransform).sizeDelta.y;
			// Row height is the larger of bubble+28 and the face icon height, plus 5. For example,
			// with text height 60 and padding 20 the bubble is 80, and 80+28 = 108 beats a
			// 100-high icon, so the row is 113.
			float listItemHeight = (_serifRT.sizeDelta.y + FRAME_PADDING) > faceIconHight  ? (_serifRT.sizeDelta.y + FRAME_PADDING)  : faceIconHight;
			
			var selfRT = this.transform as RectTransform;
			selfRT.sizeDelta = new Vector2 (selfRT.sizeDelta.x, listItemHeight + 5f);
		}

		public void OnClickFaceIcon()
		{
			_onClickFaceIcon(_messageVO.playerVOBase);
		}

		void Update()
		{
			// Same sizing as Initialize, recomputed each frame.
			_serifRT.sizeDelta = new Vector2 (_serifRT.sizeDelta.x, _contentText.preferredHeight + _padding);

			float faceIconHight = (_faceIcon.transform as RectTransform).sizeDelta.y;
			float listItemHeight = (_serifRT.sizeDelta.y + FRAME_PADDING) > faceIconHight  ? (_serifRT.sizeDelta.y + FRAME_PADDING)  : faceIconHight;

			var selfRT = this.transform as RectTransform;
			selfRT.sizeDelta = new Vector2 (selfRT.sizeDelta.x, listItemHeight + 5f);
		}

	}
}
