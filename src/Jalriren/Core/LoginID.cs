/*
 * Holds the saved device uuid and last information-view time. Social login ids are built from the
 * Facebook and Twitter SDK sessions on first read and cached until cleared. CanLogin succeeds if
 * any one of the three is present.
 */
using UnityEngine;

using System;

using Facebook.Unity;

namespace Jalriren.Core {
	public class LoginID : SavableSingleton<LoginID> {
		public string uuid = string.Empty;
		public DateTime lastSeenInformationAt;
		
		/// <summary>
		/// Saves immediately after updating the time, then refreshes the home information badge if
		/// badge data exists.
		/// </summary>
		public void TouchLastSeenInformationAt() {
			lastSeenInformationAt = App.Now;
			Save();
			if (App.core.badgeVO != null) {
				App.core.badgeVO.UpdateHomeInformation();
			}
		}
		
		private string _facebookToken;
		public string facebookToken {
			get {
				// A null result is not cached, so the SDK is queried again on each read until a
				// login yields an id.
				return _facebookToken ?? (_facebookToken = BuildFacebookToken());
			}
		}

		private string _twitterToken;
		public string twitterToken {
			get {
				return _twitterToken ?? (_twitterToken = BuildTwitterToken());
			}
		}

		/// <summary>
		/// The uuid is checked first; the social ids are only built if it is empty.
		/// </summary>
		public bool CanLogin() {
			if (!string.IsNullOrEmpty(uuid)) {
				return true;
			}
			
			if (!string.IsNullOrEmpty(facebookToken)) {
				return true;
			}

			if (!string.IsNullOrEmpty(twitterToken)) {
				return true;
			}

			return false;
		}

		public bool CanLoginTwitter() {
			return !string.IsNullOrEmpty(twitterToken);
		}

		public bool CanLoginFacebook() {
			return !string.IsNullOrEmpty(facebookToken);
		}

		public void ClearTwitterToken() {
			_twitterToken = null;
		}
		
		public void ClearFacebookToken() {
			_facebookToken = null;
		}

		private string BuildFacebookToken() {
			if (!FB.IsLoggedIn) {
				return null;
			}
			return AccessToken.CurrentAccessToken.UserId;
		}

		private string BuildTwitterToken() {
			var session = TwitterKit.Unity.Twitter.Session;
			// An id of 0 is treated the same as having no session.
			if (session == null || session.id == 0) {
				return null;
			}
			return session.id.ToString();
		}
	}
}
