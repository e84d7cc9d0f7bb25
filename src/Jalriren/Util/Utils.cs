/*
 * Static helpers for logging with a time prefix, a millisecond timer, color and time formatting,
 * time until the next day, and JSON arrays. The time formatters clamp negative input to zero and
 * build their text through ZeroPadding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Jalriren.Core;

namespace Jalriren.Util
{
    public static class Utils
    {
        public enum LogLevel
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR,
        }

        #region Log

        /// <summary>
        /// DEBUG and INFO go out as plain logs, so App's filter (errors only outside development
        /// builds) drops them in a release build.
        /// </summary>
        public static void Log(string message, LogLevel level = LogLevel.DEBUG, bool withTime = true)
        {
            if (withTime)
            {
                // Prefixes the local time of day, to the millisecond, in brackets.
                message = "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + message;
            }
            switch (level)
            {
                case LogLevel.WARNING:
                    Debug.LogWarning(message);
                    break;
                case LogLevel.ERROR:
                    Debug.LogError(message);
                    break;
                default:
                    Debug.Log(message);
                    break;
            }
        }

        public static void LogWarning(string message, bool withTime = true)
        {
            Log(message, LogLevel.WARNING, withTime);
        }

        public static void LogError(string message, bool withTime = true)
        {
            Log(message, LogLevel.ERROR, withTime);
        }

        #endregion

        /// <summary>
        /// ミリ秒単位の経過時間（起動から）。差を取って使う。
        /// </summary>
        public static int GetTimer()
        {
            // Uses real time since startup, so Time.timeScale does not affect it; the seconds are
            // truncated to whole milliseconds.
            return (int)(Time.realtimeSinceStartup * 1000f);
        }

        /// <summary>
        /// 0xRRGGBBAA の値を Color にする。例: 0xFF000080 は半透明の赤。
        /// </summary>
        public static Color ConvertHexToColor(uint hex)
        {
            // Each byte is shifted down to the low 8 bits and scaled to 0..1, with red in the top
            // byte and alpha in the bottom one; 0x80 gives about 0.502.
            float r = ((hex >> 24) & 0xFF) / 255f;
            float g = ((hex >> 16) & 0xFF) / 255f;
            float b = ((hex >> 8) & 0xFF) / 255f;
            float a = (hex & 0xFF) / 255f;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// 秒を "hh:mm:ss" にする。時間が0なら "mm:ss"。
        /// showHour=false なら時間を分に含める（90分 → "90:00"）。roundUp=true なら端数の秒を切り上げる
        /// （残り0.2秒を "00:01" と出し、"00:00" は時間切れの時だけになる）。
        /// </summary>
        public static string ConvertSecToTimeString(float sec, bool showHour = true, bool roundUp = false)
        {
            // For 3725.4, the floor is 3725, giving hour 1, min 2 and s 5, so "01:02:05". With
            // roundUp, 59.1 becomes 60 and shows "01:00".
            int total = roundUp ? (int)Math.Ceiling(sec) : (int)Math.Floor(sec);
            if (total < 0)
            {
                total = 0;
            }
            int hour = total / 3600;
            int min = total % 3600 / 60;
            int s = total % 60;
            if (!showHour)
            {
                // Minutes here are total / 60 and are not capped at 59, so 7199 gives "119:59".
                return ZeroPadding(total / 60, 2) + ":" + ZeroPadding(s, 2);
            }
            if (hour > 0)
            {
                return ZeroPadding(hour, 2) + ":" + ZeroPadding(min, 2) + ":" + ZeroPadding(s, 2);
            }
            return ZeroPadding(min, 2) + ":" + ZeroPadding(s, 2);
        }

        /// <summary>
        /// ミリ秒を小数2桁の秒まで含めた "mm:ss.ff" にする。例: 83456 → "01:23.45"。
        /// </summary>
        public static string ConvertMiliSecToTimeStringWithFewSec(int miliSec)
        {
            if (miliSec < 0)
            {
                miliSec = 0;
            }
            // Minutes are not capped either, so 3600000 gives "60:00.00". Hundredths are
            // truncated, so 999 ms shows ".99".
            int min = miliSec / 60000;
            int sec = miliSec % 60000 / 1000;
            int fewSec = miliSec % 1000 / 10;
            return ZeroPadding(min, 2) + ":" + ZeroPadding(sec, 2) + "." + ZeroPadding(fewSec, 2);
        }

        /// <summary>
        /// 3桁区切り。例: 1234567 → "1,234,567"。
        /// </summary>
        public static string ConvertIntegerToCommaString(this int value)
        {
            // The 0 keeps zero printed as "0". The group separator follows the current culture,
            // and negatives keep their sign, so -1234 gives "-1,234".
            return string.Format("{0:#,0}", value);
        }

        /// <summary>
        /// 桁数に満たない分を0で埋める。例: (5, 3) → "005"。
        /// </summary>
        public static string ZeroPadding(int value, int digits)
        {
            // D sets only a minimum digit count: (1234, 2) stays "1234", and (-5, 3) gives "-005".
            return value.ToString("D" + digits);
        }

        /// <summary>
        /// 日付が変わるまでの秒数（App.Now 基準）。
        /// </summary>
        public static int GetNextDaySec()
        {
            DateTime now = App.Now;
            // Subtracts now from midnight of the next day and truncates to whole seconds:
            // 23:59:30.5 gives 29, and exactly midnight gives 86400.
            return (int)(now.Date.AddDays(1) - now).TotalSeconds;
        }

        /// <summary>
        /// 日付が変わるまでの分数（App.Now 基準、端数切り捨て）。
        /// </summary>
        public static int GetNextDayMin()
        {
            // Truncates, so 59 seconds left gives 0 minutes.
            return GetNextDaySec() / 60;
        }

        /// <summary>
        /// リストを JSON 配列にする（int や JsonData の並び）。
        /// </summary>
        public static JsonData ToJsonData<T>(this IEnumerable<T> list)
        {
            JsonData json = new JsonData();
            // Setting the type first makes an empty list produce an empty JSON array.
            json.SetJsonType(JsonType.Array);
            foreach (T value in list)
            {
                json.Add(value);
            }
            return json;
        }
    }
}
