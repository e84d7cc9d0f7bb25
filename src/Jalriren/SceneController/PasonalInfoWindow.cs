/*
 * Static personal-information window that closes with an animation and destroys itself when
 * disposed.
 */
using UnityEngine;

namespace Jalriren.SceneController
{
	public class PasonalInfoWindow : WindowBase
	{
		public void OnClickCloseButton()
		{
			AnimationClose();
		}

		protected override void Dispose()
		{
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
