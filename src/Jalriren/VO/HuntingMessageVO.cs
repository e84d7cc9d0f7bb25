/*
 * Formats how long ago a hunting message was posted, naming only the largest whole unit above
 * zero.
 */
using System;

namespace Jalriren.VO
{
	public class HuntingMessageVO
	{
		public string content;
		public DateTime published_at;
		
		public string GetWhenPublished(DateTime time)
		{
			// Example: 1 day 5 hours gives "1日前". A published_at later than time makes every part
			// negative, so it falls through to "0秒前".
			TimeSpan timeSpan = time - published_at;
			if (timeSpan.Days > 0)
				return timeSpan.Days + "日前";
			else if (timeSpan.Hours > 0)
				return timeSpan.Hours + "時間前";
			else if (timeSpan.Minutes > 0)
				return timeSpan.Minutes + "分前";
			else if (timeSpan.Seconds > 0)
				return timeSpan.Seconds + "秒前";
			else
				return "0秒前";
		}
	}
}
