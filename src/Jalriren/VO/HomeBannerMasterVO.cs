/*
 * Master record for a home-screen banner: image, order, link and a FUNCTION value, shown within an
 * optional time window.
 */
using System;
using Jalriren.Core;

namespace Jalriren.VO
{	/// <summary>
	/// ホームバナーのマスター
	/// </summary>
	[Serializable]
	public class HomeBannerMasterVO 
	{
		public enum FUNCTION
		{
			OPEN_SITE = 1,
			GO_PAYMENT_SHOP = 2,
			GO_TOWER = 3,
			GO_GACHA = 4,
		}
		
		public int code;
		public string image_name;
		public int position;
		public string site_url;
		public int function;
		public string beginning_at_str;
		public string end_at_str;

		/// <summary>
		/// A null or empty start means shown since DateTime.MinValue; an empty end means
		/// DateTime.MaxValue.
		/// </summary>
		public DateTime beginning_at {
			get {
				return !string.IsNullOrEmpty (beginning_at_str) ? DateTime.Parse (beginning_at_str) : DateTime.MinValue;
			}
		}
		
		public DateTime end_at {
			get {
				return !string.IsNullOrEmpty (end_at_str) ? DateTime.Parse (end_at_str) : DateTime.MaxValue;
			}
		}

		public bool isShow {
			get {
                DateTime now = App.Now;
				// Inclusive at both ends against App.Now, so a banner ending exactly now still
				// shows.
				return beginning_at <= now && now <= end_at;
			}
		}
		
		public string bannerURL {
			get {
				return "https://cdn.banner-assets.example/"+image_name + ".png";
			}
		}
	}
}
