/*
 * Sets inherited list limits: maximum count 50, viewport height 520.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class WorldChatMessageList : ChatListBase {
		public void Initialize()
		{
			_maxListNum    = 50;
			_viewPortHeight = 520f;
		}
	}
}
