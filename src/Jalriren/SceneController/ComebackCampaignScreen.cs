/*
 * Full-screen comeback campaign page that shows a background texture and, while it is open, hides
 * the main overlay's content list, content and return buttons. Initialize stores a close callback
 * and the texture. The close button runs that callback first, then leaves the screen, shows the
 * content button again and disposes.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Sound;
using System;
using Jalriren.VO;

namespace Jalriren.SceneController
{
	public class ComebackCampaignScreen : ScreenBase
	{
		[SerializeField] private RawImage _bgImage;

		Action _onClickClose;

		#region SetUp
		private void Awake()
		{
			// ComebackBonus中はコンテンツ系のボタンを非表示にする
			SceneLoader.Instance.mainOverlay.HideContentListButtons();
			SceneLoader.Instance.mainOverlay.HideContentButton();
			SceneLoader.Instance.mainOverlay.HideReturnButton();
		}

		public override bool tapModalToClose
		{
			get
			{
				return false;
			}
		}
		#endregion // SetUp

		public void Initialize(Action onClickClose, Texture2D bgTexture)
		{
			_onClickClose = onClickClose;
			_bgImage.texture = bgTexture;
		}

		public void OnClickCloseButton()
		{
			if(_onClickClose != null)
			{
				_onClickClose();
			}

			CloseAndShowOverlays();
		}

		public void CloseAndShowOverlays()
		{
			ScreenManager.Return();
			SceneLoader.Instance.mainOverlay.ShowContentButton (true);
			SceneLoader.Instance.mainOverlay.ShowReturnButton (false);
			Dispose ();
		}
	}
}
