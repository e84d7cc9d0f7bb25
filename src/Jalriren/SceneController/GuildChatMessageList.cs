/*
 * Sets inherited list limits: maximum count 100, viewport height 452.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class GuildChatMessageList : ChatListBase {
		public void Initialize()
		{
			_maxListNum    = 100;
			_viewPortHeight = 452f;
		}
	}
}
