/*
 * When Initialize is called, shows the player's free and paid point counts, each followed by "個";
 * destroys the window's GameObject on disposal.
 */
using Jalriren.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class PowerConfirmationWindow : WindowBase
	{
		[SerializeField]
		private Text _freePowerText;

		[SerializeField]
		private Text _paidPowerText;

		public void Initialize()
		{
			_freePowerText.text = App.core.playerVO.free_point.ToString() + "個";
			_paidPowerText.text = App.core.playerVO.paid_point.ToString() + "個";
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
