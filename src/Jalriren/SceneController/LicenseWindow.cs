/*
 * Static license window that closes with an animation and destroys its GameObject once disposed.
 */
using UnityEngine;

namespace Jalriren.SceneController
{
	public class LicenseWindow : WindowBase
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
