/*
 * Shows two preformatted record strings and runs a callback from Dispose when the window goes
 * away.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;

namespace Scenes.ExpeditionMenu.Result
{
    /// <summary>
    /// Shows this run's clear time beside the best time before it.
    /// </summary>
    public class UpdateRecordWindow : WindowBase
    {
        [SerializeField] private Text _nowRecordText;
        [SerializeField] private Text _bestRecordText;

        private Action _callback;

        public void Initialize(string nowRecord, string bestRecord, Action callback)
        {
            // The texts are shown as given, so the caller formats the times.
            _nowRecordText.text = nowRecord;
            _bestRecordText.text = bestRecord;
            _callback = callback;
        }

        public void OnClickClose()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            if (_callback != null)
            {
                // Runs before base.Dispose and Destroy, and is skipped when no callback was given.
                _callback();
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
