/*
 * Holds one message in a conversation: its sender, its text or stamp flag, and a timestamp string
 * in "yyyy/MM/dd HH:mm" form. parsed_time turns the string into a DateTime. display_time compares
 * that with Core.App.Now to show either the days elapsed or the clock time, and last_message gives
 * a shortened preview.
 */
using UnityEngine;
using System;

using Jalriren.Util;
using Jalriren.Core;

namespace Jalriren.VO
{
    public class ConversationVO
    {
        public PlayerVOBase playerVOBase;
        public int id; // NOTE:conversation id
        public string content;
        public bool is_stamp;
        public const int MAX_TEXT_LENGTH = 26;

        public string time;
        /// <summary>
        /// When less than one full day has passed, this returns the part after the last space, i.e.
        /// the HH:mm time such as "09:30". A gap of 49 hours has Days = 2 and gives "2日前", and a
        /// null time gives an empty string.
        /// </summary>
        public string display_time
        {
            get
            {
                if(time == null)
                {
                    return string.Empty;
                }

                var time_span = Core.App.Now - parsed_time;
                if(time_span.Days > 0)
                {
                    return time_span.Days.ToString() + "日前";
                }
                else
                {
                    var s = time.Split(' ');
                    return s[s.Length - 1];
                }
            }
        }

        /// <summary>
        /// A null time falls back to Core.App.Now. Otherwise ParseExact requires exactly the
        /// "yyyy/MM/dd HH:mm" form and throws FormatException on anything else.
        /// </summary>
        public DateTime parsed_time
        {
            get
            {
                if(time == null)
                {
                    return Core.App.Now;
                }
                return DateTime.ParseExact(time, "yyyy/MM/dd HH:mm", null);
            }
        }

        /// <summary>
        /// Stamps show a fixed label instead of text. Text longer than MAX_TEXT_LENGTH (26) is cut
        /// to its first 25 characters plus "･･･", so 30 characters become 25 plus the ellipsis,
        /// while exactly 26 stay whole.
        /// </summary>
        public string last_message
        {
            get
            {
                if (is_stamp)
                {
                    return "スタンプを送信";
                }
                var str = content;
                if(str.Length > MAX_TEXT_LENGTH)
                {
                    str = str.Substring(0, 25);
                    str += "･･･";
                }
                return str;
            }
        }
    } // end of class
} // end of namespace
