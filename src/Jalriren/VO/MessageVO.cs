/*
 * One chat message whose time string is parsed on demand to build a relative label for display.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// チャットのメッセージ。message_typeはワールド・同盟・個人などのチャット種別。
	/// </summary>
	public class MessageVO
	{
		public int id;
		public int message_type;
		public string content;
		public string stamp_name;	//スタンプでなければ null
		public int guild_id;
		public string time;			//"yyyy/MM/dd HH:mm"
		public PlayerVOBase playerVOBase;

		/// <summary>
		/// 1日以上前なら "N日前"、それ以外は時刻（ConversationVOと同じ）
		/// </summary>
		public string display_time
		{
			get
			{
				if (time == null)
				{
					return string.Empty;
				}
				// parsed_time parses time again on every read.
				var time_span = Core.App.Now - parsed_time;
				// For example, after 30 hours Days is 1 and the label is "1日前". After 23 hours
				// Days is 0, so only the "HH:mm" part after the space is shown.
				if (time_span.Days > 0)
				{
					return time_span.Days.ToString() + "日前";
				}
				var s = time.Split(' ');
				return s[s.Length - 1];
			}
		}

		public DateTime parsed_time
		{
			get
			{
				if (time == null)
				{
					// A null time is treated as now, so the message counts as zero days old.
					return Core.App.Now;
				}
				// ParseExact throws a FormatException when the string does not match the pattern
				// exactly.
				return DateTime.ParseExact(time, "yyyy/MM/dd HH:mm", null);
			}
		}
	}
}
