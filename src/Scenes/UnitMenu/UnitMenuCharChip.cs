/*
 * Animates a unit chip: Initialize reloads the movie clip, plays a short hop, then loops a walk
 * that turns every two seconds. At most one coroutine is tracked in _currentIEnumerator, and each
 * start first calls DisposeIEnumerator, which resets scale and position and stops the previous
 * one. Clicking interrupts the loop with an attack and hands StartWalking to the clip so the walk
 * can resume.
 */
using System.Collections;
using System.Collections.Generic;
using Jalriren.SwfMovieClip;
using UnityEngine;

namespace Scenes.UnitMenu
{
    public class UnitMenuCharChip : MonoBehaviour
    {
        /// <summary>
        /// Handle of the running Pop or Walking coroutine, kept so the next start can stop it.
        /// </summary>
        private IEnumerator _currentIEnumerator;

        [SerializeField]
        private ShikihimeMovieClip _mc;

        public void Initialize(MovieClipAsset asset)
        {
            _mc.Clear();
            _mc.Initialize(asset);
            StartPop();
        }

        private void StartPop()
        {
            DisposeIEnumerator();
            _currentIEnumerator = Pop();
            StartCoroutine(_currentIEnumerator);
        }

        /// <summary>
        /// The rise steps are 18, 12, 6 and 0, and the fall steps are 0, 6, 12 and 18, each 0.02 s
        /// apart. That is 36 up and 36 down, so the chip lands where DisposeIEnumerator placed it
        /// before the half-second pause.
        /// </summary>
        private IEnumerator Pop()
        {
            var rt = transform as RectTransform;
            _mc.GotoAndPlay("stay_f");

            for (var i = 0; i <= 3; i++)
            {
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y + (18 - (6*i)));
                yield return new WaitForSeconds(0.02f);
            }
            for (var i = 0; i <= 3; i++)
            {
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y - (6 * i));
                yield return new WaitForSeconds(0.02f);
            }

            yield return new WaitForSeconds(0.5f);

            StartWalking();
        }

        private void StartWalking()
        {
            DisposeIEnumerator();
            _currentIEnumerator = Walking();
            StartCoroutine(_currentIEnumerator);
        }

        /// <summary>
        /// Cycles every 2 s: face right walking forward, mirror, switch to walk_b while still
        /// mirrored, then unmirror and repeat.
        /// </summary>
        private IEnumerator Walking()
        {
            var currentState = 0;
            var wait = new WaitForSeconds(2f);
            while (true)
            {
                switch (currentState)
                {
                    case 0:
                        ScaleAndFixPos(2f);
                        _mc.GotoAndPlay("walk_f");
                        yield return wait;
                        currentState = 1;
                        break;

                    case 1:
                        ScaleAndFixPos(-2f);
                        yield return wait;
                        currentState = 2;
                        break;

                    case 2:
                        ScaleAndFixPos(-2f);
                        _mc.GotoAndPlay("walk_b");
                        yield return wait;
                        currentState = 3;
                        break;

                    case 3:
                        ScaleAndFixPos(2f);
                        yield return wait;
                        currentState = 0;
                        break;

                    default:
                        yield return null;
                        break;
                }
            }
        }

        /// <summary>
        /// Resets to the unmirrored pose before stopping, so a new coroutine always starts from
        /// (-64, 96) at scale 2.
        /// </summary>
        private void DisposeIEnumerator()
        {
            ScaleAndFixPos(2f);
            if (_currentIEnumerator != null)
            {
                StopCoroutine(_currentIEnumerator);
                _currentIEnumerator = null;
            }
        }

        /// <summary>
        /// Positive scaleX puts the chip at x -64 and negative at x 64, so mirroring always comes
        /// with the move to the other side. The y scale stays 2.
        /// </summary>
        private void ScaleAndFixPos(float scaleX)
        {
            var rt = transform as RectTransform;

            if (scaleX > 0)
            {
                (transform as RectTransform).anchoredPosition = new Vector2(-64f, 96f);
            }
            else {
                (transform as RectTransform).anchoredPosition = new Vector2(64, 96f);
            }
            rt.transform.localScale = new Vector3(scaleX, 2, 1);
        }

        /// <summary>
        /// Ignored while attack_f is playing, so repeated clicks do not restart the attack.
        /// </summary>
        public void OnClickMotion()
        {
            if (_mc.currentLabel != "attack_f")
            {
                DisposeIEnumerator();
                (transform as RectTransform).transform.localScale = new Vector3(2f, 2, 2);
                _mc.GotoAndPlay("attack_f", false, 1f, StartWalking);
            }
        }
    }
}
