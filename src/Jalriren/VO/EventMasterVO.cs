/*
 * Master record for an event: kind, banner image and an optional time window read from strings.
 */
using System;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.VO
{
	[Serializable]
	public class EventMasterVO
	{
		public enum KIND
		{
			EVENTMAP = 1,
			RAID = 2,
			TOWERMAP = 3
		}

		public int id;
		public int code;
		public string name;
		public string image_name;
		public int position;
		public int kind;
		public int kind_code;
		public string beginning_at_str;
		public string end_at_str;

		public DateTime beginning_at {
			get {
                // A null or empty start means open since DateTime.MinValue; DateTime.Parse throws
                // FormatException on unreadable text.
                return !string.IsNullOrEmpty(beginning_at_str) ? DateTime.Parse(beginning_at_str) : DateTime.MinValue;
			}
		}

		public DateTime end_at {
			get {
				// A null or empty end means no end (DateTime.MaxValue).
				return !string.IsNullOrEmpty(end_at_str) ? DateTime.Parse(end_at_str) : DateTime.MaxValue;
			}
		}

		public bool isOpen {
			get {
                DateTime now = App.Now;
				// Both bounds are inclusive and compared with App.Now.
				return beginning_at <= now && now <= end_at;
			}
		}

		public string bannerURL {
			get {
				return "https://cdn.banner-assets.example/" + image_name + ".png";
			}
		}

		public static bool IsOpenAnyEvent ()
		{
			return true;
		}
	}
}
