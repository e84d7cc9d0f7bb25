/*
 * Fills one row of a gacha stopper list: the description with its line breaks removed, a shadow
 * and stamp once the entry's step is passed or its repeat limit is reached, and a frame when it is
 * the next step and repeats remain. For example, with step_count 3 and repeat_count 2, currentStep
 * 4 shows the shadow and stamp, and nextStep 3 with repeatCount 1 shows the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.SceneController;

namespace Scenes.Gacha
{
    public class StopperInfoListItem : MonoBehaviour
    {

        [SerializeField]
        private GameObject _shadowGO = null;
        [SerializeField]
        private GameObject _frameGO = null;
        [SerializeField]
        private GameObject _stampGO = null;
        [SerializeField]
        private Text _descriptionText = null;

        public void Initialize(GachaStopperMasterVO gachaStopperMasterVO, int currentStep, int nextStep, int repeatCount)
        {
            _descriptionText.text = gachaStopperMasterVO.description.Replace("\n", string.Empty);
            _shadowGO.SetActiveEx(currentStep > gachaStopperMasterVO.step_count || repeatCount >= gachaStopperMasterVO.repeat_count);
            _stampGO.SetActiveEx(currentStep > gachaStopperMasterVO.step_count || repeatCount >= gachaStopperMasterVO.repeat_count);
            _frameGO.SetActiveEx(nextStep == gachaStopperMasterVO.step_count && repeatCount < gachaStopperMasterVO.repeat_count);
        }
    }
}
