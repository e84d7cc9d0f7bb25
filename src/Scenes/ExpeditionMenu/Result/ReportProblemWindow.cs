/*
 * Lets the player choose a report reason and submit it. OnClickReasonButton lights the chosen icon
 * and stores a reason, which enables the report button. OnClickReportButton sends the player id
 * and reason through blockProxy.Block. On success it closes this window, opens
 * ConfirmReportedWindow and runs the caller's callback. Initialize must run first to set the
 * target and disable the button.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Core;

namespace Scenes.ExpeditionMenu.Result
{
    public class ReportProblemWindow : WindowBase
    {
        [SerializeField]
        private ShadingButton _reportButton = null;
        [SerializeField]
        private GameObject[] _selectedIconGOs = null;
        [SerializeField]
        private GameObject _confirmReportedWindowPrefab = null;

        private int _playerID;
        private BlockVO.REASONS _reason;
        private System.Action _reportProblemCallback;

        public void Initialize(int playerID, System.Action reportProblemCallback)
        {
            _playerID = playerID;
            _reportProblemCallback = reportProblemCallback;

            _reportButton.interactable = false;
        }

        /// <summary>
        /// Button index i is cast to reason value i + 1, for example button 2 gives the member
        /// whose value is 3, so the icon order must follow the enum order.
        /// </summary>
        public void OnClickReasonButton(int i)
        {
            if(_reason == BlockVO.REASONS.Unselected)
            {
                _reportButton.interactable = true;
            }

            // All icons are cleared before one is lit, so only the latest choice shows.
            _selectedIconGOs.ForEach(a => a.SetActive(false));

            _selectedIconGOs[i].SetActive(true);

            _reason = (BlockVO.REASONS)(i + 1);
        }

        public void OnClickReportButton()
        {
            // Stops a submit that has no chosen reason.
            if (_reason == BlockVO.REASONS.Unselected)
            {
                return;
            }

            // Everything in the lambda runs only when Block invokes it after the request
            // completes.
            App.proxy.blockProxy.Block(_playerID, _reason, () =>
            {
                AnimationClose();

                var confirmReportedWindow = Instantiate(_confirmReportedWindowPrefab).GetComponent<ConfirmReportedWindow>();
                WindowManager.OpenWithModal(confirmReportedWindow);

                _reportProblemCallback.Invoke();
            });
        }

        public void OnClickClose()
        {
            AnimationClose();
        }
    }
}
