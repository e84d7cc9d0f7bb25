/*
 * Plays a unit's level-up presentation: it fades the screen in with a jingle, loads and slides in
 * the unit's face image, then reveals the new level and the per-stat gains. A later tap fades the
 * screen out and returns to the previous screen. Initialize must run first, because it stores the
 * unit and starting level that Animation reads and creates the alpha subscription that closing
 * disposes. Screen opacity comes from the reactive _alpha value, which Go tweens and which the
 * subscription copies into the canvas group.
 */
using System;
using Jalriren.Core;
using Jalriren.Sound;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using Scenes.UnitMenu;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class LevelUpAnimationScreen : ScreenBase
    {
        /// <summary>
        /// Used for both alpha fades, the face slide-in and the wait that follows the slide.
        /// </summary>
        private const float MOVE_UNIT_TIME = 0.4f;
        /// <summary>
        /// Time each stat's mask takes to grow to full width in StatusAllocation.
        /// </summary>
        private const float MOVE_DIFF_STATUS_TIME = 0.2f;

        private UnitVO _unitVO;
        
        [SerializeField]
        private CutInOut _faceSceneCutinout;
        [SerializeField]
        private Text _jobName;
        [SerializeField]
        private ImageNum _beforeLevel;
        [SerializeField]
        private ImageNum _afterLevel;
        [SerializeField]
        private StatusAssignment _statusValues;
        [SerializeField]
        private StatusAllocation _diffValues;
        [SerializeField]
        private SEContainer _tokkunJingle;
        [SerializeField]
        private CanvasGroup _group;
        /// <summary>
        /// Level before the level-up; it indexes the job attribute master for the "before" status.
        /// </summary>
        private int _fromLevel;

        /// <summary>
        /// Tween target: Go animates its "Value" property, and the subscription forwards each
        /// change to _group.alpha.
        /// </summary>
        private ReactiveProperty<float> _alpha = new ReactiveProperty<float>();
        private IDisposable _aplhaSubscription;

        /// <summary>
        /// Stays false until WaitAbleToClose finishes, so OnClickScreen ignores early taps.
        /// </summary>
        private bool _ableToClose;

        public void Initialize(UnitVO unitVO, int fromLevel)
        {
            _unitVO = unitVO;
            _fromLevel = fromLevel;
            // The main overlay is hidden while this screen is open and is shown again only when
            // the fade-out completes.
            App.sceneLoader.mainOverlayGO.SetActive(false);

            _aplhaSubscription = _alpha.Subscribe(a => _group.alpha = a);
            _group.alpha = 0;

            _statusValues.SetData(unitVO);
            _jobName.text = unitVO.name;
            // The two-second close timer runs alongside the fade and the animation, so closing can
            // begin before the stat reveal ends.
            StartCoroutine(WaitAbleToClose());

            _beforeLevel.CreateNum(fromLevel);
            var tween = FadeCanvasAlpha(1);
            // The face load and stat animation start only after the fade-in has finished.
            tween.setOnCompleteHandler(t =>
            {
                t.destroy();
                StartAnimation();
            });
            tween.play();

            _tokkunJingle.PlaySE();
            return;
        }

        void StartAnimation()
        {
            SceneLoader.Instance.LoadAssetBundleAsync(_unitVO.face_scene_image_path, (asset) =>
            {
                var cutin = Instantiate((GameObject)asset);
                // Passing false keeps the prefab's local layout under the cut-in transform.
                cutin.transform.SetParent(_faceSceneCutinout.transform, false);
                StartCoroutine(Animation());
            });
        }

        IEnumerator Animation()
        {
            //前LvのStatus取得
            var beforeStatusVO = App.core.jobAttributeMasters[_unitVO.base_job_attribute_code][_fromLevel].statusVO;
            //現在のLvのStatus取得
            var afterStatusVO = App.core.jobAttributeMasters[_unitVO.base_job_attribute_code][_unitVO.job_level].statusVO;
            // Per-stat difference between the two levels' master statuses; StatusAllocation shows
            // it.
            var diffStatusVO = StatusVO.GetDiffStatusVO(beforeStatusVO,afterStatusVO);
            // Slides the face image 700 units right of its current local position over 0.4 s. The
            // new level appears 0.4 s later, and after another 0.25 s the stats start, each 0.1 s
            // after the previous one.
            _faceSceneCutinout.StartFadeIn(MOVE_UNIT_TIME, _faceSceneCutinout.transform.localPosition + Vector3.right * 700);
            yield return new WaitForSeconds(MOVE_UNIT_TIME);
            _afterLevel.CreateNum(_unitVO.job_level, true);
            yield return new WaitForSeconds(0.25f);
            _diffValues.Initialize(diffStatusVO,MOVE_DIFF_STATUS_TIME, 0.1f);
        }

        IEnumerator WaitAbleToClose()
        {
            yield return new WaitForSeconds(2);
            _ableToClose = true;
        }

        /// <summary>
        /// Tweens _alpha.Value from its current value to the target over MOVE_UNIT_TIME; the caller
        /// must call play.
        /// </summary>
        GoTween FadeCanvasAlpha(float alpha)
        {
            var goConfig = new GoTweenConfig();
            goConfig.floatProp("Value", alpha);
            return Go.to(_alpha, MOVE_UNIT_TIME, goConfig);
        }

        public void OnClickScreen()
        {
            if (!_ableToClose)
            {
                return;
            }

            var tween = FadeCanvasAlpha(0);
            tween.setOnCompleteHandler(t =>
            {
                t.destroy();

                // Stops forwarding alpha to the canvas group before returning to the previous
                // screen.
                _aplhaSubscription.Dispose();

                App.sceneLoader.mainOverlayGO.SetActive(true);
                ScreenManager.Return();
            });
            tween.play();
            
        }
    }
}
