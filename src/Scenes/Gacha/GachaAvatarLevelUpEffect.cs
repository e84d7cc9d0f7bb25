/*
 * Plays a short avatar effect and then reports back through the callback. In level-up mode it
 * shows the previous and new level, spawns a particle and drops the "level up" text into place. In
 * get-point mode it spawns a particle over the icon, then swaps the icon for the point group. Both
 * modes end with PlayAlphaFadeTween, whose completion calls the callback and destroys the object.
 * OnDisable routes to Dispose, which destroys any tweens that were created.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalriren.VO;
using Scenes.Shared;

namespace Scenes.Gacha
{
    public class GachaAvatarLevelUpEffect : MonoBehaviour
    {
        [SerializeField] private Transform _sortintLayer;
        [SerializeField] private AvatarIcon _avatarIcon;
        [SerializeField] private GameObject[] _stars;
        [SerializeField] private GameObject _levelUpText;
        [SerializeField] private GameObject _particlePrefab;
        [SerializeField] private Text _prevLevelText;
        [SerializeField] private Text _nextLevelText;
        [SerializeField] private GameObject _levelUpGroup;
        [SerializeField] private GameObject _getPointGroup;
        [SerializeField] private GameObject _getPointParticlePrefab;

        /// <summary>
        /// Distance the "level up" text is raised before it drops back to its layout position.
        /// </summary>
        private const float TWEEN_DISTANCE = 320.0F;
        private const float START_RUG = 0.05f;

        private Action _callback;

        private GoTweenFlow _animationFlow;
        private GoTweenChain _pointAnimationChain;
        private GoTweenChain _whiteOutTweenChain;
        private GoTweenChain _alphaFadeChain;


        public void Initialize(AvatarMasterVO vo, Action callback, bool getPoint = false)
        {
            _callback = callback;
            _avatarIcon.Initialize(vo);

            if (getPoint)
            {
                PlayGetPointAnimation(vo);
            }
            else
            {
                _levelUpGroup.SetActive(true);
                // Shows the level just left and the level reached; for example, a level 5 record
                // displays 4 and 5.
                _prevLevelText.text = (vo.level - 1).ToString();
                _nextLevelText.text = vo.level.ToString();
                PlayLevelUpAnimation(vo);
                PlayAlphaFadeTween();
            }

        }

        private void PlayLevelUpAnimation(AvatarMasterVO vo)
        {
            RectTransform particle = Instantiate(_particlePrefab).transform as RectTransform;

            particle.SetParent(transform, false);
            // Making the particle the first child draws it behind the other children.
            particle.SetAsFirstSibling();
            particle.anchoredPosition = new Vector2(-15, 90);
            // The particle removes itself after 2 s, independently of the tweens.
            Destroy(particle.gameObject, 2f);

            _animationFlow = new GoTweenFlow();
            Vector3 parentLv = _levelUpText.GetRectTransform().anchoredPosition3D;

            // Raising the text by 320 and then tweening by a relative -320 over 0.5 s with
            // QuintOut returns it to its original spot.
            _levelUpText.GetRectTransform().anchoredPosition = new Vector3(parentLv.x, parentLv.y + TWEEN_DISTANCE, parentLv.z);
            GoTween levelUp = _levelUpText.GetRectTransform().anchoredPositionTo(0.5f, new Vector2(0, -TWEEN_DISTANCE), GoEaseType.QuintOut, true);

            _animationFlow.insert(0f, levelUp);
            _animationFlow.play();

        }

        private void PlayGetPointAnimation(AvatarMasterVO vo)
        {
            GameObject particle = null;
            _pointAnimationChain = new GoTweenChain();
            // This chain only waits 1.2 s; its handlers do the work. On init a particle is placed
            // at the icon's anchored position under the sorting layer. On completion the icon is
            // swapped for the point group and the fade starts.
            _whiteOutTweenChain = new GoTweenChain().appendDelay(1.2f);
            _whiteOutTweenChain.setOnInitHandler(t =>
            {
                particle = Instantiate(_getPointParticlePrefab, _sortintLayer, false);
                particle.GetRectTransform().anchoredPosition = ((RectTransform)_avatarIcon.transform).anchoredPosition;
            });
            _whiteOutTweenChain.setOnCompleteHandler(t =>
            {
                // Unity's overloaded null check skips the work once this component has been
                // destroyed, for example by Dispose.
                if (this != null)
                {
                    _avatarIcon.gameObject.SetActive(false);
                    _getPointGroup.SetActive(true);
                    PlayAlphaFadeTween();
                }
            });
            // Timeline: 0.5 s wait, 1.2 s white-out, then 0.7 s more. The particle is removed at
            // about 2.4 s. The fade starts at 1.7 s, and the callback runs about 3 s after that.
            _pointAnimationChain
                .appendDelay(0.5f)
                .append(_whiteOutTweenChain)
                .appendDelay(0.7f);  // 光が消えてからのdelay
            _pointAnimationChain.setOnCompleteHandler(t =>
            {
                if (this != null)
                {
                    // particle is captured by the closure and is assigned only when the white-out
                    // chain's init handler has run.
                    Destroy(particle);
                    _pointAnimationChain.destroy();
                }
            });
            _pointAnimationChain.play();
        }

        private void PlayAlphaFadeTween()
        {
            GoTweenConfig fadeOutConf = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 0f)).setEaseType(GoEaseType.CubicIn);
            // Holds the effect for 2 s, then fades the root CanvasGroup to zero over 1 s; CubicIn
            // keeps the start of the fade slow.
            _alphaFadeChain = new GoTweenChain()
                .appendDelay(2f)    // アニメーション後のdelay
                .append(new GoTween(GetComponent<CanvasGroup>(), 1f, fadeOutConf));  //最後のアルファアニメーション時間

            _alphaFadeChain.setOnCompleteHandler(t =>
            {
                // The callback runs before the GameObject is destroyed and must be non-null.
                _callback();
                Destroy(gameObject);
            });
            _alphaFadeChain.play();
        }


        /// <summary>
        /// Each tween is destroyed only if its mode created it; the fields are nulled so a repeated
        /// call skips them.
        /// </summary>
        public void Dispose()
        {
            if (_animationFlow != null)
            {
                _animationFlow.destroy();
                _animationFlow = null;
            }
            if (_alphaFadeChain != null)
            {
                _alphaFadeChain.destroy();
                _alphaFadeChain = null;
            }
            if (_pointAnimationChain != null)
            {
                _pointAnimationChain.destroy();
                _pointAnimationChain = null;
            }
            if (_whiteOutTweenChain != null)
            {
                _whiteOutTweenChain.destroy();
                _whiteOutTweenChain = null;
            }
            Destroy(gameObject);
        }

        private void OnDisable()
        {
            // Disabling the effect therefore tears it down and destroys its GameObject as well.
            Dispose();
        }
    }
}
