/*
 * Saves audio volumes and mute flags, chat new-message display toggles, and a garden party count.
 */
using System;

using UnityEngine;

namespace Jalriren.Core {
	public class Settings : SavableSingleton<Settings> {
		[Serializable]
		public class Volumes {
			public float bgm = 0.7f;
			public float voice = 0.7f;
			public float se = 0.7f;

			public bool isMuteBGM = false;
			public bool isMuteVoice = false;
			public bool isMuteSE = false;

			public override string ToString () {
				return string.Format ( "Volumes bgm: {0}, voice: {1}, se: {2}, isMuteBGM: {3}, isMuteVoice: {4}, isMuteSE: {5}",
				                       bgm, voice, se, isMuteBGM, isMuteVoice, isMuteSE );
			}
		}

		private Volumes _volumes;
		public Volumes volumes {
			get {
				// The volumes object is created on demand. Saved data without it, or a null given
				// to the setter, still yields the defaults of 0.7 with nothing muted.
				if (_volumes == null) {
					_volumes = new Volumes ();
				}
				return _volumes;
			}
			set {
				_volumes = value;
			}
		}
		
		public bool worldNewMessageIsDisp = true;

		public bool questionNewMessageIsDisp = true;

		public bool guildNewMessageIsDisp = true;

		public bool personalNewMessageIsDisp = true;

		public int garden_party_num = 5;
	}
}
