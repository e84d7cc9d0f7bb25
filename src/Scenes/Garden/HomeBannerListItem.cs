/*
 * Banner entry that loads its image from the master's bannerURL and reports clicks with that
 * master. Listeners are cleared first, so reusing the item does not stack handlers from earlier
 * Initialize calls.
 */
using Jalriren.VO;
using UnityEngine;
using System;
namespace Scenes.Garden {
	public class HomeBannerListItem : MonoBehaviour {
		[SerializeField] UnityEngine.UI.Button _button;
		[SerializeField] Jalriren.UI.WWWTexture _wwwTexture;

		public void Initialize(HomeBannerMasterVO master, Action<HomeBannerMasterVO> onClick) {
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => { onClick(master); });
			_wwwTexture.SetTexture(master.bannerURL);
		}

		public void Dispose() {
			_button.onClick.RemoveAllListeners();
			_wwwTexture.Dispose();
		}
	}
}
