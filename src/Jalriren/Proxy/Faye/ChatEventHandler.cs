/*
 * Routes one world-chat push into the matching message list on App.core, then to a callback. The
 * payload under "data" becomes a MessageVO through App.proxy.messageProxy, and its message_type
 * picks the list. GENERAL and GACHA share one list, and a message of any other type is stored
 * nowhere but still passed to the callback.
 */
using UnityEngine;
using LitJson;

using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO; 

namespace Jalriren.Proxy.Faye
{
	public class ChatEventHandler
	{
		public ChatEventHandler(JsonData json, System.Action<MessageVO> onReceiveChatMessage)
		{
			HandleWorldChatEvent(json, onReceiveChatMessage);
		}

		/// <summary> ワールドチャットをハンドルする </summary>
		private void HandleWorldChatEvent(JsonData json, System.Action<MessageVO> onReceiveChatMessage)
		{
			if (!json.Keys.Contains("data")) {
				Utils.Log ("not contain data.");
				return;
			}
			
			JsonData data = json["data"];
			
			// With no callback, the message is neither built nor stored.
			if (onReceiveChatMessage != null) {
				MessageVO message = App.proxy.messageProxy.BuildMessageVO (data);

				//やりとり用の配列操作
				switch (message.message_type) {
				case (int)MessageType.GENERAL:
				case (int)MessageType.GACHA:
					App.core.messageVOList.Add (message);
					break;
				case (int)MessageType.QUESTION:
					App.core.questionMessageVOList.Add (message);
					break;
				case (int)MessageType.GUILD:
					App.core.guildMessageVOList.Add (message);
					break;
				case (int)MessageType.PERSONAL:
					App.core.personalMessageVOList.Add (message);
					break;
				}
				
				onReceiveChatMessage (message);
			}
		}
   }
}
