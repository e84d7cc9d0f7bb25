/*
 * Sets inherited list limits: maximum count 50, viewport height 452.
 */
using UnityEngine;

namespace Jalriren.SceneController {
	public class GuildChatMemberList : ChatListBase {
		public void Initialize()
		{
			_maxListNum    = 50;
			_viewPortHeight = 452f;
		}
	}
}
