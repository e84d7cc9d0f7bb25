/*
 * Handles one pushed system message: only update_information is acted on, which creates badgeVO if
 * it is absent and then marks the home information with the current time; other commands are
 * ignored without a log.
 */
using Jalriren.Core;
using Jalriren.Util;
using LitJson;

namespace Jalriren.Proxy.Faye
{
	public class SystemEventHandler
	{
		public SystemEventHandler(JsonData json)
		{
			HandleSystemEvent(json);
		}

		private void HandleSystemEvent(JsonData json)
		{
			if (!json.Keys.Contains("data"))
			{
				Utils.Log("not contain data.");
				return;
			}
			var data = json["data"];
		
			if (!data.Keys.Contains("command"))
			{
				Utils.Log("not contain command.");
				return;
			}
			var command = (string)data["command"];
		
			switch (command)
			{
				case "update_information":
					App.core.badgeVO = App.core.badgeVO ?? new VO.BadgeVO();
					App.core.badgeVO.UpdateHomeInformation(App.Now);
					break;
			}
		}
	}
}
