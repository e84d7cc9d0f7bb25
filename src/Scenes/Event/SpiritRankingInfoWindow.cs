/*
 * Shows a window that switches between a ranking panel and a progress panel, each filled from a
 * proxy callback, and sends its other buttons to the shop, a spirit-selection window or a
 * description window. Initialize opens on the ranking panel. Closing plays the close animation,
 * and Dispose destroys the game object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;

namespace Scenes.Event
{
	public class SpiritRankingInfoWindow : WindowBase
	{
		[SerializeField] private SpiritRankingProgressInfo _progressInfo;
		[SerializeField] private SpiritRanking _valentineRanking;
		[SerializeField] private GameObject _selectSpiritWindow;
		[SerializeField] private GameObject _valentineDescWindow;

		public SpiritRankingInfoWindow()
		{
		}

		public void Initialize()
		{
			this.OnClickOpenRankingButton();
		}

		public void OnClickOpenMashiroInfoButton() {

			// Panels switch only inside the callback, so the view stays unchanged until the
			// used-medal count arrives.
			App.proxy.spiritRankingProxy.GetUsedMedalNum((int num) => {
				this._progressInfo.gameObject.SetActive(true);
				this._valentineRanking.gameObject.SetActive(false);
				this._progressInfo.Initialize(num);
			} );
		}

		public void OnClickOpenRankingButton() {

			App.proxy.spiritRankingProxy.GetRanking((List<VoteRankingVO> list) => {
				this._progressInfo.gameObject.SetActive(false);
				this._valentineRanking.gameObject.SetActive(true);
				this._valentineRanking.Initialize(list);
			} );
		}

		public void OnClickGoShopButton()
		{
			this.OnClickCloseButton();
			ShopSceneController.Load();
		}

		public void OnClickSendItemButton()
		{
			// This window starts closing before the vote list is requested; the selection window
			// is created and opened modally only once the list comes back.
			this.OnClickCloseButton();

			App.proxy.spiritRankingProxy.GetMyVote((List<VoteRankingVO> list) => {
				var window = Instantiate(this._selectSpiritWindow).GetComponent<SpiritRankingSelectSpiritWindow>();
				window.Initialize(list);
				WindowManager.OpenWithModal(window, true);
			} );
		}

		public void OnClickBanner() {
			var window = Instantiate(this._valentineDescWindow).GetComponent<EventDescWindow>();
			WindowManager.OpenWithModal(window, true);
		}

		public void OnClickCloseButton()
		{
			this.AnimationClose(null);
		}

		protected override void Dispose()
		{
			base.Dispose();
			// After base cleanup the whole game object is destroyed, so a closed window is not
			// reused.
			Destroy(this.gameObject);
		}
	}
}
