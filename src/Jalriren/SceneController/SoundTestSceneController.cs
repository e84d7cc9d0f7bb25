/*
 * Lists the game's BGM and SE names with their indices and plays the one a button index picks
 * through SoundManager. Each frame it shows every sound that is playing. onBeforeEnter records the
 * BGM that was playing on entry. onBeforeQuit stops all SE and then plays that BGM again, or stops
 * the BGM if none was playing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
    /// <summary>
    /// サウンドテスト（設定ウィンドウの「サウンドテスト」で開く）。ゲームの BGM と SE を番号で選んで
    /// SoundManager で鳴らす（音量とミュートは設定のもの）。メニューバーの戻るボタンで来たシーンへ戻り
    /// （SceneLoader の戻り先）、その時に来る前の BGM に戻す。
    /// </summary>
    public class SoundTestSceneController : SceneControllerBase
    {
        public const string SCENE_NAME = "SoundTest";

        /// <summary>
        /// ゲームの BGM（シーンと戦闘の結果で鳴らすもの）
        /// </summary>
        public static readonly string[] bgmNames = { "gacha", "shop01", "storymap01", "result_win", "result_lose" };

        /// <summary>
        /// ゲームの SE
        /// </summary>
        public static readonly string[] seNames = SEPlayer.audioClipNames.Concat(new[] { "critical" }).ToArray();

        [SerializeField] private Text _bgmListText;
        [SerializeField] private Text _seListText;
        [SerializeField] private Text _playingText;

        private string _prevBGMName;

        public override string sceneName
        {
            get { return SCENE_NAME; }
        }

        public override bool ableToReturnButton
        {
            get { return true; }
        }

        protected override void Awake()
        {
            base.Awake();
            onBeforeEnter += () =>
            {
                // 開いた設定ウィンドウは閉じる
                WindowManager.CloseAllWindow();
                // Read before any test sound is played, so it holds the previous scene's BGM. An
                // empty or null name means nothing was playing.
                _prevBGMName = SoundManager.Instance.bgmPlayer.playingBGMName;
                // Each line pairs an index with a name, e.g. "0: gacha" then "1: shop01". That
                // index is the one OnClickBGMButton and OnClickSEButton take.
                _bgmListText.text = string.Join("\n", bgmNames.Select((name, i) => i + ": " + name));
                _seListText.text = string.Join("\n", seNames.Select((name, i) => i + ": " + name));
            };
            onBeforeQuit += () =>
            {
                SoundManager.Instance.StopSE();
                if (string.IsNullOrEmpty(_prevBGMName))
                {
                    SoundManager.Instance.StopBGM();
                }
                else
                {
                    SoundManager.Instance.PlayBGM(_prevBGMName);
                }
            };
        }

        /// <summary>
        /// 鳴っている BGM と SE
        /// </summary>
        protected override void Update()
        {
            // The BGM name comes first, then each SE for which sePlayer.IsPlaying is true. Empty
            // names are dropped, so with only "shop01" playing the text is "再生中: shop01".
            var playing = new[] { SoundManager.Instance.bgmPlayer.playingBGMName }
                .Concat(seNames.Where(SoundManager.Instance.sePlayer.IsPlaying))
                .Where(name => !string.IsNullOrEmpty(name));
            _playingText.text = "再生中: " + string.Join(", ", playing);
        }

        public void OnClickBGMButton(int index)
        {
            // An index outside bgmNames throws IndexOutOfRangeException.
            SoundManager.Instance.PlayBGM(bgmNames[index]);
        }

        public void OnClickSEButton(int index)
        {
            SoundManager.Instance.PlaySE(seNames[index]);
        }

        public void OnClickStopButton()
        {
            SoundManager.Instance.StopBGM();
            SoundManager.Instance.StopSE();
        }

        protected override void OnQuitCompleteLocal()
        {
            Dispose();
        }
    }
}
