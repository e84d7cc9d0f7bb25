/*
 * Captures the screen to a fixed file under persistentDataPath and posts it with text through
 * TwitterKit. TakeScreenShot must run first: it deletes the old file and starts the capture.
 * ScreenShotTweet then waits up to three seconds for the new file before opening the compose
 * screen. onComplete runs on every outcome, including no session or no file.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using TwitterKit.Unity;
using Jalriren.Core;

namespace Scenes.Shared
{
    /// <summary>
    /// 画面のスクリーンショットを撮り、それを添えて Twitter に投稿する
    /// </summary>
    public class ScreenShotTweetManager : MonoBehaviour
    {
        private const string SCREEN_SHOT_FILE_NAME = "screenshot.png";

        /// <summary>
        /// スクリーンショットはフレームの終わりに書き出されるので、投稿はファイルができるまで待つ（最大この秒数）
        /// </summary>
        private const float SCREEN_SHOT_WAIT_SECONDS = 3f;

        private static ScreenShotTweetManager _instance;

        public static ScreenShotTweetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = App.Instance.FindDeep("ScreenShotTweetManager").GetComponent<ScreenShotTweetManager>();
                }
                return _instance;
            }
        }

        private string screenShotPath
        {
            get { return Path.Combine(Application.persistentDataPath, SCREEN_SHOT_FILE_NAME); }
        }

        public void TakeScreenShot()
        {
            // Deleting first means the wait below only sees a file from this capture.
            DeleteScreenShot();
            // 相対パスは persistentDataPath に書き出される
            ScreenCapture.CaptureScreenshot(SCREEN_SHOT_FILE_NAME);
        }

        public void DeleteScreenShot()
        {
            if (File.Exists(screenShotPath))
            {
                File.Delete(screenShotPath);
            }
        }

        /// <summary>
        /// 撮ったスクリーンショットを添えた投稿画面を出す。Twitter にログインしていなければ投稿しない。
        /// 投稿・失敗・キャンセルのどれでも最後に onComplete を呼ぶ。
        /// </summary>
        public void ScreenShotTweet(string text, string hashtag, Action onComplete)
        {
            StartCoroutine(TweetAfterScreenShot(text, hashtag, onComplete));
        }

        private IEnumerator TweetAfterScreenShot(string text, string hashtag, Action onComplete)
        {
            // Uses real time, so a paused or slowed timeScale does not stretch the wait.
            float startTime = Time.realtimeSinceStartup;
            // Checks once per frame; after 3 seconds it stops waiting and the file check below
            // decides what happens.
            while (!File.Exists(screenShotPath) && Time.realtimeSinceStartup - startTime < SCREEN_SHOT_WAIT_SECONDS)
            {
                yield return null;
            }

            var session = Twitter.Session;
            // A null session means no Twitter login, so nothing is posted and onComplete still
            // runs.
            if (session == null || !File.Exists(screenShotPath))
            {
                Complete(onComplete);
                yield break;
            }

            // An empty hashtag sends null rather than an array holding an empty tag.
            string[] hashtags = string.IsNullOrEmpty(hashtag) ? null : new[] { hashtag };
            Twitter.Compose(session, screenShotPath, text, hashtags,
                tweetId => Complete(onComplete),
                error => Complete(onComplete),
                () => Complete(onComplete));
        }

        private void Complete(Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
