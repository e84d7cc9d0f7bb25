using System;
using Jalriren.Core;
using Jalriren.SceneController;
using PaperPlaneTools;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	/// <summary>
	/// The game's window for RateBox's review prompt: RateBox hands it the text and the rate,
	/// later and never buttons, and it opens itself with a modal. Ticking "never show again"
	/// saves the opt-out that RateBoxManager checks, whichever button closes the window.
	/// </summary>
	public class ReviewAlertWindow : WindowBase, IAlertPlatformAdapter
	{
		[SerializeField]
		private Button _positiveButton;
		[SerializeField]
		private Button _neutralButton;
		[SerializeField]
		private Button _negativeButton;
		[SerializeField]
		private Toggle _neverShowToggle;

		private AlertButton _neutral;

		/// <summary>
		/// Tapping outside the window answers "later".
		/// </summary>
		public override Action onClickModal
		{
			get { return () => OnClickAlertButton(_neutral); }
		}

		public void Show(string title, string message, AlertButton positiveButton, AlertButton neutralButton, AlertButton negativeButton)
		{
			titleText = title;
			mainText = message;
			_neutral = neutralButton;
			SetButton(_positiveButton, positiveButton);
			SetButton(_neutralButton, neutralButton);
			SetButton(_negativeButton, negativeButton);
			WindowManager.OpenWithModal(this, true);
		}

		/// <summary>
		/// A button RateBox leaves out (null) is hidden.
		/// </summary>
		private void SetButton(Button button, AlertButton alertButton)
		{
			button.gameObject.SetActive(alertButton != null);
			button.onClick.RemoveAllListeners();
			if (alertButton == null) return;
			button.FindDeep("Text").GetComponent<Text>().text = alertButton.Title;
			button.onClick.AddListener(() => OnClickAlertButton(alertButton));
		}

		private void OnClickAlertButton(AlertButton alertButton)
		{
			// Ignores taps while opening or closing so an answer is not given twice.
			if (mode != Mode.Opened) return;
			if (_neverShowToggle.isOn)
			{
				SavableSingleton<RateData>.Instance.viewRateWindow = false;
				SavableSingleton<RateData>.Instance.Save();
			}
			if (alertButton != null && alertButton.Handler != null)
			{
				alertButton.Handler();
			}
			AnimationClose();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
