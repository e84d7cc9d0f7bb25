/*
 * Sets inherited list limits (maximum 100, viewport 520) and toggles the object referenced as the
 * no-list message.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class PersonalChatMemberList : ChatListBase {
		[SerializeField] private GameObject _noListMessageGO;

		public void Initialize()
		{
			_maxListNum    = 100;
			_viewPortHeight = 520f;
		}

		public void SetNoListMessage(bool flag){
			_noListMessageGO.SetActive(flag);
		}
	}
}
