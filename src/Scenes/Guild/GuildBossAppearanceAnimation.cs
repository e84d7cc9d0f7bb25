/*
 * One-shot boss appearance effect that turns on the modal canvas raycast and plays a tween chain.
 * The chain half-fades the blackout over 1s, widens the purple line to 682 over 0.5s and then
 * starts the text animation. It holds for 2s, fades the blackout fully over 0.7s and waits 0.3s.
 * When it ends, the raycast is turned off and the GameObject destroys itself.
 */
using System;
using Jalriren.Sound;
using Jalriren.SceneController;
using UnityEngine;

using Scenes.Shared;

namespace Scenes.Guild
{
    public class GuildBossAppearanceAnimation : MonoBehaviour
    {
        [SerializeField] SuperAvatarGetTexts _superAvatarGetTexts;
        [SerializeField] CanvasGroup _blackOut;
        [SerializeField] RectTransform _purpleLine;
        [SerializeField] SEContainer _startSE;
        [SerializeField] SEContainer _finishSE;
        Action _blackOutCallback;
        GoTweenConfig _halfFadeInConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 0.5f));
        GoTweenConfig _fadeInConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 1));
        GoTweenChain _chain;
        public void StartEffect(Action blackOutCallback)
        {
            gameObject.SetActive(true);
            _blackOutCallback = blackOutCallback;
            CanvasModal.Instance.raycast = true;
            StartAnimation();
        }

        private void StartAnimation()
        {
            var tween2 = _purpleLine.sizeDeltaTo(0.5f, new Vector2(682, _purpleLine.sizeDelta.y), GoEaseType.Linear);
            tween2.setOnCompleteHandler((t) =>
            {
                _superAvatarGetTexts.AnimationStart();
            });

            // In each GoTween the last argument runs when that step completes. So the finish sound
            // plays after the half fade, and the caller's callback runs after the full fade,
            // before the final delay.
            _chain = new GoTweenChain()
                .append(new GoTween(_blackOut, 1, _halfFadeInConfig, (t) =>{_finishSE.PlaySE();}))
                .append(tween2)
                .appendDelay(2)
                .append(new GoTween(_blackOut, 0.7f, _fadeInConfig, (t) =>{_blackOutCallback();}))
                .appendDelay(0.3f);

            _chain.setOnCompleteHandler((t) =>
            {
                CanvasModal.Instance.raycast = false;
                _startSE.PlaySE();
                Destroy(gameObject);
            });
            _chain.play();
        }

        /// <summary>
        /// Destroys the chain if the object is removed mid-sequence, so its tweens stop with the
        /// object.
        /// </summary>
        void OnDestroy() {
            if (_chain != null) {
                _chain.destroy();
            }
        }
    }
}
