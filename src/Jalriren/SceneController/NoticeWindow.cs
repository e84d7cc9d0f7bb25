/*
 * Notice window that closes through Close rather than AnimationClose and destroys itself on
 * disposal.
 */
using UnityEngine;

namespace Jalriren.SceneController
{
	public class NoticeWindow : WindowBase
	{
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
