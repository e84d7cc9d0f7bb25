/*
 * Menu hub whose buttons mostly instantiate a window prefab, initialize it where needed, open it
 * modally through WindowManager and then close this menu. The help, contact and guide pages open
 * in the in-app web view, while the encyclopedia and official site open externally through
 * Application.OpenURL.
 */
using System;
using Jalriren.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class OtherWindow : WindowBase
	{
		[SerializeField]
		private GameObject _settingWindowPrefab;
		[SerializeField]
		private GameObject _licenseWindowPrefab;
		[SerializeField]
		private GameObject _pasonalInfoWindowPrefab;
		[SerializeField]
		private GameObject _SCTLWindowPrefab;
		[SerializeField]
		private GameObject _paymentTermsWindowPrefab;
		[SerializeField]
		private GameObject _SNSLinkWindowPrefab;
		[SerializeField]
		private GameObject _galleryWindowPrefab;
		[SerializeField]
		private GameObject _enhancementItemListWindowPrefab;
		[SerializeField]
		private GameObject _stampListWindowPrefab;
		[SerializeField]
		private Button _unitEncycl;
		[SerializeField]
		private Button _officialHPBanner;
		Action _reloadGardenCallBack;

		/// <summary>
		/// Stores the callback that OnClickSoundButton passes to SettingWindow; until Init runs,
		/// that callback is null.
		/// </summary>
		public void Init(Action reloadGardenCallBack)
		{
			_reloadGardenCallBack = reloadGardenCallBack;
		}

		public void OnClickSoundButton()
		{
			var window = Instantiate(_settingWindowPrefab).GetComponent<SettingWindow>();
			window.Initialize(_reloadGardenCallBack);
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickHelpButton()
		{
			App.webView.Show(ServerConfig.Instance.siteHost + "/help", "ヘルプ");
		}

		public void OnClickContactButton()
		{
			// Builds a query string by appending key=value& for each pair and trimming the final
			// '&', with name, OS and model URL-escaped first. Example: pairs a=1 and b=2 give
			// ...?a=1&b=2&, trimmed to ...?a=1&b=2.
			var url = ServerConfig.Instance.siteHost + "/supports?";
			var playerVO = App.core.playerVO;

			var parameters = new System.Collections.Generic.Dictionary<string, string>()
			{
				{"display_id", playerVO.display_id},
				{"player_name", WWW.EscapeURL(playerVO.name)},
				{"device_os", WWW.EscapeURL(SystemInfo.operatingSystem)},
				{"device_model", WWW.EscapeURL(App.deviceModel)},
			};
			foreach (var p in parameters) {
				url += p.Key + "=" + p.Value + "&";
			}
			url = url.TrimEnd('&');

			App.webView.Show(url, "お問い合わせ");
		}

		public void OnClickLicenseButton()
		{
			// The license, payment terms, SCTL and personal-info windows open without an
			// Initialize call, unlike the SNS, gallery, item and stamp windows.
			var window = Instantiate(_licenseWindowPrefab).GetComponent<LicenseWindow>();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickRuleButton()
		{
			var window = Instantiate(_paymentTermsWindowPrefab).GetComponent<Scenes.Shared.PaymentTermsWindow>();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickSpecificProductButton()
		{
			var window = Instantiate(_SCTLWindowPrefab).GetComponent<Scenes.Shared.SCTLWindow>();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickPasonalInfoButton()
		{
			var window = Instantiate(_pasonalInfoWindowPrefab).GetComponent<PasonalInfoWindow>();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickSNSLinkButton()
		{
			var window = Instantiate(_SNSLinkWindowPrefab).GetComponent<SNSLinkWindow>();
			window.Initialize();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickGalleryButton()
		{
			var window = Instantiate(_galleryWindowPrefab).GetComponent<GalleryWindow>();
			// Initialize builds the gallery tiles before the window is shown.
			window.Initialize();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickItemButton()
		{
			var window = Instantiate(_enhancementItemListWindowPrefab).GetComponent<EnhancementItemListWindow>();
			window.Initialize();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickStampListButton()
		{
			var window = Instantiate(_stampListWindowPrefab).GetComponent<FavoriteStampListItemWindow>();
			window.Initialize();
			WindowManager.OpenWithModal(window);
			Close();
		}

		public void OnClickUnitEncycl()
		{
			// Uses constant URLs from ServerConfig and leaves the app, whereas the help and guide
			// buttons use instance values shown in the web view.
			Application.OpenURL(ServerConfig.ENCYCLOPEDIA_URL);
		}

		public void OnClickOfficialHPBanner()
		{
			Application.OpenURL(ServerConfig.SITE_URL);
		}

        public void OnClickTeachingBanner()
        {
			App.webView.Show(ServerConfig.Instance.siteTextBook, "指南書");
        }


		public void OnClickCloseButton()
		{
			Close();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
