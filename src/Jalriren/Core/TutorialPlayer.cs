/*
 * Steps through a tutorial's StepVO list one at a time. A step with a story hands PlayStep to
 * StoryManager as the finish callback, and a step without one moves straight on. State lives in
 * the index, the play flag and the completion callback: Init sets them and starts at once, and
 * Finish or ForceStopTutorial clears them and hides the no-touch modal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalriren.VO;

namespace Jalriren.Core
{
    /// <summary>
    /// チュートリアルのステップを順に再生する。ストーリーのあるステップはストーリーを流す。
    /// 呼ぶ側が読み込みの間に出した NotTouchModal は、最後のステップが終わった時に消す。
    /// </summary>
    public class TutorialPlayer : MonoBehaviour
    {
        [SerializeField]
        private GameObject _notTouchModalGO;

        private static TutorialPlayer _instance;

        private List<StepVO> _stepVOs;
        private int _currentStepIndex;
        private Action _onComplete;
        private bool _isPlaying;

        public static TutorialPlayer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = App.Instance.FindDeep("TutorialPlayer").GetComponent<TutorialPlayer>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// 画面を触れないようにするモーダルの表示切り替え
        /// </summary>
        public void SetNotTouchModal(bool isNotTouch)
        {
            _notTouchModalGO.SetActive(isNotTouch);
        }

        public void Init(TutorialVO tutorialVO, Action onComplete = null)
        {
            _stepVOs = tutorialVO.stepVOs;
            _currentStepIndex = 0;
            _onComplete = onComplete;
            _isPlaying = true;
            // An empty step list finishes inside this call, so onComplete runs before Init
            // returns.
            PlayStep();
        }

        public bool IsPlayingTutorial()
        {
            return _isPlaying;
        }

        /// <summary>
        /// 再生中のストーリーも止めて終わる。完了のコールバックは呼ばない。
        /// </summary>
        public void ForceStopTutorial()
        {
            // StoryManager is touched only while this tutorial is running and a story is playing.
            if (_isPlaying && StoryManager.Instance.IsStoryPlaying())
            {
                StoryManager.Instance.ForceStopStory();
            }
            _isPlaying = false;
            _stepVOs = null;
            _onComplete = null;
            SetNotTouchModal(false);
        }

        private void PlayStep()
        {
            // A story callback that arrives after ForceStopTutorial does nothing here.
            if (!_isPlaying)
            {
                return;
            }
            if (_currentStepIndex >= _stepVOs.Count)
            {
                Finish();
                return;
            }
            var stepVO = _stepVOs[_currentStepIndex];
            // The index is incremented before the story starts, so its callback resumes at the
            // next step; for example, steps [story, none, story] run 0, 1 and 2, then finish when
            // the index reaches 3.
            _currentStepIndex++;
            if (stepVO.storyVO != null)
            {
                StoryManager.Instance.storyPlay(stepVO.storyVO, PlayStep);
            }
            else
            {
                // Story-less steps run by direct recursion within the same call.
                PlayStep();
            }
        }

        private void Finish()
        {
            // The callback is copied and the state cleared before calling it, so an onComplete
            // that calls Init for another tutorial keeps its new callback and state.
            var onComplete = _onComplete;
            _isPlaying = false;
            _stepVOs = null;
            _onComplete = null;
            SetNotTouchModal(false);
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
