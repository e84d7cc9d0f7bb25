/*
 * Drives the rank-up panel: before and after rank, max AP, max job level and healed stamina.
 * Initialize sets state to TANKO and flattens the value rows. ShowInfoAsync pops the rows in one
 * by one and moves state through POPNUM to CLOSE. OnClick passes the current state as an int to
 * the callback given to Initialize, so the owner decides what each tap does. The four tween
 * factories slide the ribbon and main content between y 0 and y 640.
 */
using System.Collections;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.Util;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
	public class RankUpModule : MonoBehaviour
	{

        private RankUpVO        _rankUpVO;

        [SerializeField]
        private RectTransform   _ribonRt;
        [SerializeField]
        private RectTransform    _mainContentRt;
        [SerializeField]
        private ImageNum       _beforeRankNum;
        [SerializeField]
        private ImageNum       _afterRankNum;
        [SerializeField]
        private Text            _beforeApText;
        [SerializeField]
        private Text            _afterApText;
        [SerializeField]
        private Text            _beforeMaxJobLevelText;
        [SerializeField]
        private Text            _afterMaxJobLevelText;
        [SerializeField]
        private RectTransform   _apHealedRt;
        [SerializeField]
        private Text            _apHealedText;
        [SerializeField]
        private Button          _button;
        [SerializeField]
        private ParticleSystem  _effect;


        /// <summary>
        /// Values travel as ints through onClick and the owner compares them with (int)STATE casts,
        /// so both sides rely on the same declaration order.
        /// </summary>
        public enum STATE
        {
            TANKO,
            POPNUM,
            CLOSE,
            NONE     
        }

        /// <summary>
        /// Public because the owner also writes it when a tap skips ahead or the panel closes.
        /// </summary>
        public STATE state = STATE.NONE;

        private System.Action<int>  _onClick;

        public void Initialize(RankUpVO rankUpVO, int healAP, System.Action<int> onClick)
        {
            state = STATE.TANKO;
            // The rows below start at scale (2,0,1), zero height and double width, so
            // ShowInfoAsync's scale to (1,1,1) makes each one pop open.
            gameObject.SetActive(true);

            ((_beforeApText.transform) as RectTransform).localScale = new Vector3(2, 0, 1);
            ((_afterApText.transform) as RectTransform).localScale = new Vector3(2, 0, 1);

            ((_beforeMaxJobLevelText.transform) as RectTransform).localScale = new Vector3(2, 0, 1);
            ((_afterMaxJobLevelText.transform) as RectTransform).localScale = new Vector3(2, 0, 1);

            ((_apHealedRt) as RectTransform).localScale = new Vector3(2, 0, 1);



            // OnClick needs this set, so Initialize must run before any tap.
            _onClick = onClick;
            _rankUpVO = rankUpVO;
            _afterRankNum.CreateNum(rankUpVO.after_rank, true, true);
            _beforeRankNum.CreateNum(rankUpVO.before_rank);

            _beforeApText.text = rankUpVO.before_max_ap.ConvertIntegerToCommaString();
            _beforeMaxJobLevelText.text = rankUpVO.before_max_job_level.ConvertIntegerToCommaString();

            _afterApText.text = _rankUpVO.after_max_ap.ConvertIntegerToCommaString();
            _afterMaxJobLevelText.text = _rankUpVO.after_max_job_level.ConvertIntegerToCommaString();

            // 回復したT-AP数を表示
            _apHealedText.text = $"スタミナが{healAP}回復しました";
        }

        public IEnumerator ShowInfoAsync()
        {
            // While POPNUM is set, taps match no case in the owner, so the reveal cannot be
            // interrupted.
            state = STATE.POPNUM;

            _effect.Play();

            // Each row scales for 0.2s and the next starts 0.2s later. Six waits give about 1.2s
            // before taps can close the panel.
            yield return new WaitForSeconds(0.2f);

            ((_beforeApText.transform) as RectTransform).scaleTo(0.2f, new Vector3(1f, 1f, 1f));
            yield return new WaitForSeconds(0.2f);

            ((_afterApText.transform) as RectTransform).scaleTo(0.2f, new Vector3(1f, 1f, 1f));
            yield return new WaitForSeconds(0.2f);

            ((_beforeMaxJobLevelText.transform) as RectTransform).scaleTo(0.2f, new Vector3(1f, 1f, 1f));
            yield return new WaitForSeconds(0.2f);

            ((_afterMaxJobLevelText.transform) as RectTransform).scaleTo(0.2f, new Vector3(1f, 1f, 1f));
            yield return new WaitForSeconds(0.2f);

            ((_apHealedRt) as RectTransform).scaleTo(0.2f, new Vector3(1f, 1f, 1f));

            yield return new WaitForSeconds(0.2f);

            // Only from here does a tap reach the owner's close branch.
            state = STATE.CLOSE;
        }

        public void OnClick()
        {
            _onClick((int)state);
        }

        public void Dispose()
        {
            // This path hides the panel without going through the owner's close animation.
            _button.interactable = false;
            gameObject.SetActive(false);

        }

        public GoTween RibonFadeInTween()
        {
            // Each factory keeps the current x and moves only y over 0.5s. Fading in targets 0.
            GoTween t = _ribonRt.anchoredPositionTo(0.5f, new Vector2(_ribonRt.anchoredPosition.x, 0), GoEaseType.ExpoOut);
            return t;
        }

        public GoTween MainFadeInTween()
        {
            GoTween t = _mainContentRt.anchoredPositionTo(0.5f, new Vector2(_mainContentRt.anchoredPosition.x, 0), GoEaseType.BackOut);
            return t;
        }

        public GoTween RibonFadeOutTween()
        {
            // Fading out targets y 640, and the fade-in factories bring the content back to 0.
            GoTween t = _ribonRt.anchoredPositionTo(0.5f, new Vector2(_ribonRt.anchoredPosition.x, 640), GoEaseType.ExpoIn);
            return t;
        }

        public GoTween MainFadeOutTween()
        {
            GoTween t = _mainContentRt.anchoredPositionTo(0.5f, new Vector2(_mainContentRt.anchoredPosition.x, 640), GoEaseType.BackIn);
            return t;
        }

    }
}
