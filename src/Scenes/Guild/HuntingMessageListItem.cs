using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Guild
{
	/// <summary>
	/// One line of the hunt's message feed and how long ago it was posted.
	/// </summary>
	public class HuntingMessageListItem : MonoBehaviour
	{
		[SerializeField] private Text _contentText;
		[SerializeField] private Text _timeText;

		public void Initialize(HuntingMessageVO messageVO)
		{
			_contentText.text = messageVO.content;
			_timeText.text = messageVO.GetWhenPublished(App.Now);
		}
	}
}
