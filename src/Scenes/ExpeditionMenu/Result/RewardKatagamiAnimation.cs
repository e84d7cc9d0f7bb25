/*
 * Plays a reward effect sequence as a coroutine. It fades a dark modal in, plays one particle
 * effect to its end, spawns two more, fades a white overlay in, then fades it out and calls back.
 * A touch sets _skip_motion, which ends each remaining wait at once. Initialize starts the
 * coroutine and wraps the callback so that finishing also stops the coroutine and destroys this
 * object.
 */
using UnityEngine;

namespace Scenes.ExpeditionMenu.Result
{
    public class RewardKatagamiAnimation : MonoBehaviour
    {
        [SerializeField]
        private GameObject _gachaStopperEffect1 = null;
        [SerializeField]
        private GameObject _gachaStopperEffect2 = null;
        [SerializeField]
        private GameObject _gachaStopperEffect3 = null;
        [SerializeField]
        private CanvasGroup _modal = null;
        [SerializeField]
        private CanvasGroup _white = null;

        // フィールド
        bool _skip_motion;
        /// <summary>
        /// Holds the wrapper built by Initialize; it runs when the final fade-out completes.
        /// </summary>
        public System.Action _callback;
        /// <summary>
        /// Shared configs tween a CanvasGroup's alpha to 1 or to 0.
        /// </summary>
        private GoTweenConfig _fadeInConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 1));
        private GoTweenConfig _fadeOutConfig = new GoTweenConfig().addTweenProperty(new FloatTweenProperty("alpha", 0));

        Coroutine _coroutine;


        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(System.Action callback)
        {
            // The caller's callback runs first, then the coroutine is stopped and the object
            // destroyed, so the wrapper can only run once.
            _callback = () =>
            {
                callback();
                StopCoroutine(_coroutine);
                Destroy(gameObject);
            };
            // Started by name and kept as a handle so the wrapper can stop it.
            _coroutine = StartCoroutine("GachaStopperEffect");
        }

        /// <summary>
        /// アニメーターめんどくさいから 0→1→2の数字制御でコードです
        /// </summary>
        // ガチャストッパのエフェクト
        System.Collections.IEnumerator GachaStopperEffect()
        {
            #region 黒フレーム
            // step counts finished fades: 1 after the modal fade and 2 after the white fade; each
            // wait also ends once skip is set.
            var step = 0;
            var tween = new GoTween(_modal, 0.2f, _fadeInConfig, (_) => step = 1);
            Go.addTween(tween);
            yield return new WaitWhile(() => step < 1 && _skip_motion == false);
            // The tween is removed whether it finished or was skipped, so a skip leaves the modal
            // at a partial alpha.
            Go.removeTween(tween);
            tween.destroy();
            #endregion

            #region フィルム不要部（シネスコの黒目線入る）
            var effect2 = Instantiate(_gachaStopperEffect2, transform, false).GetComponent<ParticleSystem>();
            // Waits until the particle system stops on its own or a touch skips it.
            yield return new WaitUntil(() => effect2.isStopped || _skip_motion == true);
            Destroy(effect2.gameObject);
            #endregion
            #region ラメ
            var effect1 = Instantiate(_gachaStopperEffect1, transform, false).FindDeep("glitter2").GetComponent<ParticleSystem>();
            #endregion
            #region 霧
            var effect3 = Instantiate(_gachaStopperEffect3, transform, false).GetComponent<ParticleSystem>();
            #endregion

            #region 白フレーム
            var chain = new GoTweenChain();
            chain.append(new GoTween(_white, 1f, _fadeInConfig, (_) => step = 2));
            chain.play();
            yield return new WaitWhile(() => step < 2 && _skip_motion == false);
            // After a skip the chain stops mid-fade, so the alphas are forced to their end values:
            // white fully on, modal off.
            chain.destroy();
            _white.alpha = 1;
            _modal.alpha = 0;
            #endregion
            var tweener = Go.to(_white, 0.5f, _fadeOutConfig);
            // Both remaining effects are removed as the 0.5 s white fade-out begins, and the
            // callback fires when that fade completes.
            Destroy(effect1.gameObject);
            Destroy(effect3.gameObject);

            tweener.setOnCompleteHandler(_ => _callback());
        }

        private void Update()
        {
            // Only the first touch's Began phase counts, and the skip flag is never cleared.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    _skip_motion = true;
                }
            }

        }
    }
}
