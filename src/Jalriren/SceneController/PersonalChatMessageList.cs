/*
 * Sets inherited list limits: maximum count 100, viewport height 452.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class PersonalChatMessageList : ChatListBase {
		public void Initialize()
		{
			_maxListNum    = 100;
			_viewPortHeight = 452f;
		}
	}
}
