/*
 * Modal window that shows one block of description text. The close button runs the closing
 * animation, and Dispose destroys the GameObject after the base cleanup.
 */
using UniRx;

using UnityEngine;
using UnityEngine.UI;

using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Jalriren.Util;

using Scenes.Shared;

namespace Scenes.Matching
{
  public class RaidBossDescriptionWindow : WindowBase
  {
    [SerializeField]
    private Text _descriptionText;

	  public void Initialize (string descriptionText) {
      _descriptionText.text = descriptionText;
    }

    public void OnClickCloseButton ()
    {
      AnimationClose ();
    }

    protected override void Dispose()
    {
      base.Dispose();
      Destroy(this.gameObject);
    }

  }
}
