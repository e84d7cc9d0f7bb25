/*
 * Static window whose cancel button closes it; disposing destroys its GameObject after base
 * cleanup.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;

namespace Scenes.Shared
{
public class SCTLWindow : WindowBase {

		public void OnClickCancelButton ()
		{
				AnimationClose ();
		}

		protected override void Dispose ()
		{
				base.Dispose ();
				Destroy (gameObject);
		}

}
}
