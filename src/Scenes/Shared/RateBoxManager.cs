/*
 * Wraps the RateBox library for the app review prompt. Initialize configures it with the store
 * address, a postpone cooldown chosen by build type and a minimum custom event count, and the
 * other methods show the prompt or adjust its statistics. ShowRateBox does nothing while the saved
 * RateData flag is off, and installs a fresh ReviewAlertWindow as the alert adapter before each
 * show.
 */
using UnityEngine;
using Jalriren.SceneController;
using PaperPlaneTools;
using Jalriren.Core;

namespace Scenes.Shared {
	public class RateBoxManager: MonoBehaviour {
		
		[SerializeField]
		GameObject _reviewAlertWindowPrefab;
		
		static RateBoxManager _instance;
		
		/// <summary>
		/// The prompt needs at least 5 custom events; postponing waits 300 seconds in development
		/// builds and 93,600 seconds (26 hours) otherwise.
		/// </summary>
		const int MIN_CUSTOM_EVENT_COUNT = 5;
		const int COOL_DOWN_SECONDS_FOR_DEV = 300;
		const int COOL_DOWN_SECONDS_FOR_PRODUCTION = 26 * 60 * 60;
		
		/// <summary>
		/// Found once under the App object and cached.
		/// </summary>
		public static RateBoxManager Instance {
			get {
				if(_instance == null){
					_instance = App.Instance.FindDeep("RateBoxManager").GetComponent<RateBoxManager>();
				}
				return _instance;
			}
		}
		
		string rateUrl {
			get {
				return"https://play.google.com/store/apps/details?id=com.jalriren.hinemosu";
			}
		}
		
		public  void Initialize () {
			var settings = new RateBoxSettings();
			settings.UseIOSReview = true;
			
			var ts = new RateBoxTextSettings();
			ts.RejectButtonTitle = string.Empty;
			
			var conditions = new RateBoxConditions();
			if(App.Instance.IsDevelopmentBuild) {
				conditions.PostponeCooldownInSeconds = COOL_DOWN_SECONDS_FOR_DEV;
			}else {
				conditions.PostponeCooldownInSeconds = COOL_DOWN_SECONDS_FOR_PRODUCTION;
			}
			
			conditions.MinCustomEventsCount = MIN_CUSTOM_EVENT_COUNT;
			
			RateBox.Instance.Init (rateUrl, conditions, ts, settings);
		}
		
		public void ShowRateBox (bool force = false) {
			if(SavableSingleton<RateData>.Instance.viewRateWindow == false) {
				return;
			}

			Debug.Log("RateBox: CustomEventCount = " + RateBox.Instance.Statistics.CustomEventCount);
			
			RateBox.Instance.AlertAdapter = Instantiate (_reviewAlertWindowPrefab).GetComponent<ReviewAlertWindow>();
			
			if(force){
				RateBox.Instance.ForceShow();
			}else{
				RateBox.Instance.Show();
			}
		}

		public void IncrementCustomCounter(int value = 1){
			RateBox.Instance.IncrementCustomCounter(value);
		}

		public void InitializeCustomCounter(){
			RateBox.Instance.Statistics.CustomEventCount = 0;
		}

		public void ClearStatistics(){
			RateBox.Instance.ClearStatistics();
		}
	}
}

namespace Jalriren.Core {
	public class RateData : SavableSingleton<RateData> {
		public bool viewRateWindow = true;
	}
}
