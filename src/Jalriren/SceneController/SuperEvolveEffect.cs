/*
 * Plays a full-screen evolve effect and then stamps in a set of texts. SuperEvolveEffect spawns a
 * line effect prefab, plays a sound and fades a white overlay in over one second. At full white it
 * runs the caller's callback, removes the effect and fades the overlay out over half a second,
 * then plays a finish sound and starts SuperAvatarGetTexts. That class shrinks each text from
 * double size while fading it in, 0.3 s apart. After the last text lands, it cycles BlinkGraphic
 * components in an endless coroutine until the object is destroyed.
 */
using System;
using System.Collections.Generic;
using Jalriren.Sound;
using Jalriren.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class SuperAvatarGetTexts : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _textParents;
        [SerializeField]
        private List<BlinkGraphic> _blinkGraphics;

        [SerializeField]
        private Material _brightA;

        Coroutine _coroutine;
        
        GoTweenChain _chain;

        /// <summary>
        /// Gap between handling one blink graphic and the next.
        /// </summary>
        private const float DIF_TIME = 0.075f;
        /// <summary>
        /// Pause after each full round; with four graphics a round takes 4 × 0.075 + 1.5 = 1.8 s.
        /// </summary>
        private const float WAIT_TIME = 1.5f;
        
        /// <summary>
        /// Scale each text settles at after shrinking from 2.
        /// </summary>
        public float end_size = 1.1f;

        public void AnimationStart()
        {
            for (int i = 0; i < _textParents.Count; i++)
            {
                StartStampAnimation(i);
            }
        }

        private void StartStampAnimation(int i)
        {
            var go = _textParents[i];
            var cg = go.GetComponent<CanvasGroup>();
    
            cg.alpha = 0;

            var _duration = 0.6f;

            go.transform.localScale = new Vector3(2, 2, 1);
            
            GoTween sizeTween = go.transform.scaleTo(_duration, end_size, GoEaseType.QuintIn);
            
            var fadeInConfig = new GoTweenConfig()
                .addTweenProperty(new FloatTweenProperty("alpha", 1));

            GoTween fadeTween = new GoTween(cg, _duration, fadeInConfig);

            _chain = new GoTweenChain();

            var flow = new GoTweenFlow();
            
            // Each text gets its own chain, and the 0.3 × i offset staggers them: three texts
            // start at 0, 0.3 and 0.6 s, and the last finishes at 1.2 s.
            flow.insert(0.3f*i, sizeTween);
            flow.insert(0.3f*i, fadeTween);
            
            _chain.append(flow);
            
            _chain.setOnCompleteHandler((t) => {

                // Only the last text's completion starts the blink loop, so blinking begins once
                // every text has appeared.
                if (i == _textParents.Count - 1)
                {
                    // Started by method name as a string, so renaming BlinkTexts breaks this call.
                    _coroutine = this.StartCoroutine("BlinkTexts");
                }

                go.transform.GetChild(0).GetComponent<Image>().material = _brightA;
                
                t.destroy();
            });
            
            _chain.play();
        }

        private System.Collections.IEnumerator BlinkTexts()
        {
            while (true)
            {
                foreach (var blink in _blinkGraphics)
                {
                    if (blink.enabled)
                    {
                        blink.sec = 0;
                    }
                    else
                    {
                        blink.enabled = true;
                    }

                    yield return new WaitForSeconds(DIF_TIME);
                }

                yield return new WaitForSeconds(WAIT_TIME);
            }
        }

        private void OnDestroy()
        {
            // The blink loop never ends on its own, so it is stopped here along with the tween.
            if (_chain != null)
                _chain.destroy();
            
            if (_coroutine != null)
                StopCoroutine(_coroutine);
        }
    }
    
    public class SuperEvolveEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject _gachaLineAvatarEffectPrefab;
        
        [SerializeField]
        private GameObject _effectParent;
        
        [SerializeField]
        private SuperAvatarGetTexts _superAvatarGetTexts;

        [SerializeField]
        private CanvasGroup _white;

        [SerializeField]
        private SEContainer _brightSE;
  
        [SerializeField]
        private SEContainer _finishSE;

        GoTweenConfig _fadeInConfig = new GoTweenConfig()
            .addTweenProperty(new FloatTweenProperty("alpha",1));
        
        GoTweenConfig _fadeOutConfig = new GoTweenConfig()
            .addTweenProperty(new FloatTweenProperty("alpha", 0));

        private Action _whiteOutCallback;
        private Action _callback;
        
        GoTweenChain _chain;

        public void StartEffect(Action whiteOutCallback)
        {
            _whiteOutCallback = whiteOutCallback;
            
            StartAnimation();
        }

        void StartAnimation()
        {
            var effect = Instantiate<GameObject>(_gachaLineAvatarEffectPrefab, _effectParent.transform, false);

            _chain = new GoTweenChain()
                .append(new GoTween(_white, 1f, _fadeInConfig, (t) => {
                    
                    // Runs while the screen is fully white and before the effect is removed; it is
                    // called without a null check, so StartEffect needs a non-null callback.
                    _whiteOutCallback();
                    
                    Destroy(effect.gameObject);
                    
                    // Sets alpha to exactly 1 before the fade-out tween begins.
                    _white.alpha = 1;
                    
                    var waite = Go.to(_white, 0.5f, _fadeOutConfig);

                    waite.setOnCompleteHandler((_) =>
                    {
                        _finishSE.PlaySE();
                        
                        _superAvatarGetTexts.AnimationStart();
                    });  
                }));
      
            // The bright sound plays as the fade-in starts, not when it ends.
            _brightSE.PlaySE();
            
            _chain.play();
        }

        private void OnDestroy()
        {
            if (_chain != null)
                _chain.destroy();
        }
    }
}
