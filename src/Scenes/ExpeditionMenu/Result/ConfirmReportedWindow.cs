/*
 * Holds a modal window that confirms a report was sent; its close button closes it with
 * AnimationClose.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;

namespace Scenes.ExpeditionMenu.Result
{
    public class ConfirmReportedWindow : WindowBase
    {
        public void OnClickClose()
        {
            AnimationClose();
        }
    }
}
