/*
 * Plays a story over the current screen and tears it down afterwards. storyPlay shows the story
 * canvas and collects every asset bundle the story's scenes, voice map and face builder name. It
 * loads those bundles behind a connection modal, then activates either the 2D or the regular
 * StoryPlayer and hands it the bundles. Finishing or skipping runs FadeIn, which hides the canvas,
 * disposes the player and this manager's objects, releases bundle memory and restores the BGM
 * cached at the start. _is2d, set once per play, decides which player every later call targets.
 * ForceStopStory does the same teardown at once, without a tween.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;
using Jalriren.SceneController;
using Jalriren.VO;
using System.Linq;
using Jalriren.UI;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
using Jalriren.UI.Story;

namespace Jalriren.Core
{
	/// <summary>
	/// ストーリー管理クラス
	/// </summary>
    public class StoryManager : MonoBehaviour
	{
		[SerializeField]
		GameObject _backgroundPanelGO;
		[SerializeField]
		GameObject _skipButtonGO;

		[SerializeField]
		GameObject _skipButton2dGO;
		[SerializeField]
		StoryPlayer _storyPlayer;

		[SerializeField]
		StoryPlayer _storyPlayer2d;

		GameObject _storySceneContentGO;

		/// <summary>
		/// Set lazily by Instance. FadeIn, FadeOut and ForceStopStory read this static rather than
		/// this, so it must have been set through Instance first.
		/// </summary>
		private static StoryManager _instance;

		/// <summary>
		/// BGM that was playing when storyPlay began. RestoreBGM resumes it, and FadeIn then
		/// empties it.
		/// </summary>
		string _cachedBGMName;

		public static StoryManager Instance
		{
			get
			{
                if (_instance == null)
                {
					_instance = App.Instance.FindDeep("StoryManager").GetComponent<StoryManager>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Looks up the same named object as Instance. FadeOut activates it and Dispose deactivates
		/// it.
		/// </summary>
		GameObject StorySceneContentGO
		{
			get
			{
				if (_storySceneContentGO == null)
				{
					_storySceneContentGO = App.Instance.FindDeep("StoryManager");
				}
				return _storySceneContentGO;
			}
		}


		/// <summary>
		/// Holds the completion callback given to storyPlay. SkipAction invokes it, and Dispose
		/// swaps in a no-op so a later skip calls nothing.
		/// </summary>
		private event Action onSkipButtonClick;

		bool _is2d;

		/// <summary>
		/// ストーリー再生
		/// </summary>
		public void storyPlay(StoryVO storyVO, Action callback = null, Action<string,Action> inputCallback = null, bool is2d = false)
		{
			// Starts before the bundles load, so the canvas is already fading in under the
			// connection modal.
			FadeOut();
			_is2d = is2d;

			this._cachedBGMName = SoundManager.Instance.bgmPlayer.playingBGMName;

			var loadAssetBundleNameList = new List<string>();
			// Null or empty paths are skipped, so a scene without a background, SE or symbol adds
			// nothing.
			foreach (var sceneVO in storyVO.sceneVOs) {
				if (!string.IsNullOrEmpty(sceneVO.background_asset_bundle_path)) {
					loadAssetBundleNameList.Add(sceneVO.background_asset_bundle_path);
				}
				if (!string.IsNullOrEmpty(sceneVO.se_asset_bundle_path)) {
					loadAssetBundleNameList.Add(sceneVO.se_asset_bundle_path);
				}
				if (!string.IsNullOrEmpty(sceneVO.symbol_asset_bundle_path))
				{
					loadAssetBundleNameList.Add(sceneVO.symbol_asset_bundle_path);
				}
			}
			StoryCodeAndSceneIndexToVoiceMap.GetVoicePaths(storyVO.code).ForEach(a =>
			{
				loadAssetBundleNameList.Add(a);
			});

			loadAssetBundleNameList.AddRange(FaceScenePathBuilder.Run(storyVO.sceneVOs, is2d));
			// Scenes sharing a bundle add its path once each, so two scenes with the same
			// background give two entries before this line and one after.
			loadAssetBundleNameList = loadAssetBundleNameList.Distinct().ToList();
			// 事前ロード

			SceneLoader.Instance.ShowHTTPConnectionModal(" 通信中", true);
			SceneLoader.Instance.LoadAssetBundlesAsync(loadAssetBundleNameList, (assetBundles) =>
			{
                SceneLoader.Instance.HideHTTPConnectionModal();

                // Both players are deactivated before the chosen one is shown, so IsStoryPlaying
                // sees exactly the player in use.
                _storyPlayer.gameObject.SetActive(false);
                _storyPlayer2d.gameObject.SetActive(false);

                var player = GetCurrentShowPlayer();
                player.gameObject.SetActive(true);
                player.Initialize(storyVO, assetBundles, _is2d, () =>
                  {
                      // Normal end of the story: FadeIn tears everything down, then the caller's
                      // callback runs.
                      storyVO = null;
                      FadeIn();
                      if (callback != null)
                      {
                          callback();
                      }
                  }, inputCallback);
            });

            // Both skip buttons are wired at once, before loading completes, and receive the same
            // callback.
            OnClickSkipButton(callback, storyVO.skip_dialog_flg, _skipButtonGO);
            OnClickSkipButton(callback, storyVO.skip_dialog_flg, _skipButton2dGO);
        }

        /// <summary>
        /// ストーリー停止リソース状態後始末
        /// </summary>
        protected virtual void Dispose()
        {
            _skipButtonGO.GetComponent<Button>().onClick.RemoveAllListeners();
            onSkipButtonClick = () => { };

            StorySceneContentGO.SetActive(false);
            _storyPlayer2d.gameObject.SetActive(false);
            _storyPlayer.gameObject.SetActive(false);
        }

        /// <summary>
        /// 表示するストーリープレイヤーを返す
        /// </summary>
        private StoryPlayer GetCurrentShowPlayer()
        {
            if (_is2d)
            {
                return _storyPlayer2d;
            }
            else
            {
                return _storyPlayer;
            }
        }

        /// <summary>
        /// スキップボタンを押した時にスキップボタンの押下可不可フラグを制御する
        /// </summary>
        /// <param name="callback">コールバック処理</param>
        private void OnClickSkipButton(Action callback, bool skip_dialog_fig, GameObject go)
        {
            onSkipButtonClick = callback;
            var skipButton = go.GetComponent<Button>();
            // Old listeners are removed first, so repeated plays do not stack handlers on the same
            // button.
            skipButton.onClick.RemoveAllListeners();
            skipButton.enabled = true;
            skipButton.onClick.AddListener(() =>
            {
                // With the flag set, SkipAction runs only when the dialog is confirmed; the
                // negative choice has no action.
                if (skip_dialog_fig)
                {
                    WindowManager.OpenWithModal(YesNoWindow.Build("確認", "新しい機能の説明です。\n説明をスキップしますか？",
                        () =>
                        {
                            SkipAction();
                        }, null), true);
                }
                else
                {
                    SkipAction();
                }
                // Voice stops and the button disables on the click itself. Only the next
                // OnClickSkipButton call enables it again.
                SoundManager.Instance.StopVoice();
                skipButton.enabled = false;
            });
        }

        /// <summary>ストーリースキップ
        /// 
        /// </summary>
        private void SkipAction()
        {
            // A story still asking for its input (the game-start story's name) skips up to it only.
            if (GetCurrentShowPlayer().SkipToInput())
            {
                return;
            }
            // No pending input remains, so the story ends just as a normal finish would, then the
            // stored callback runs.
            this.FadeIn();
            if (this.onSkipButtonClick != null)
            {
                this.onSkipButtonClick();
            }
        }

        /// <summary>
        /// フェードイン
        /// </summary>
        private void FadeIn()
        {
            // Tweens alpha to 0 over 0.5 seconds. Player and manager are disposed only in
            // onComplete, while bundle memory release and BGM restore happen immediately.
            var go = new GoTweenConfig();
            var canvasGroup = _instance.GetComponent<CanvasGroup>();
            go.floatProp("alpha", 0f, false);

            var player = GetCurrentShowPlayer();
            player.DisposePrevBackGround();

            SceneLoader.Instance.ReleaseAssetBundleMemory();

            go.onComplete((tween) =>
            {
                canvasGroup.alpha = 0;
                player.Dispose();
                Dispose();
            });
            Go.to(canvasGroup, 0.5f, go);
            RestoreBGM();

            // Emptied so that a later RestoreBGM without a new storyPlay stops all BGM.
            this._cachedBGMName = string.Empty;
        }

        /// <summary>
        /// フェードアウト
        /// </summary>
        private void FadeOut()
        {
            var go = new GoTweenConfig();
            var canvasGroup = _instance.GetComponent<CanvasGroup>();
            StorySceneContentGO.SetActive(true);
            // Forces alpha to 0 at tween start, so the 0.5-second fade always rises from hidden to
            // 1.
            go.onInit((tween) =>
            {
                canvasGroup.alpha = 0f;
            });
            go.floatProp("alpha", 1f, false);
            go.onComplete((tween) =>
            {
                canvasGroup.alpha = 1f;
            });
            Go.to(canvasGroup, 0.5f, go);

        }

        /// <summary>
        /// BGMを復旧させる
        /// </summary>
        private void RestoreBGM()
        {
            // Empty means nothing was cached, so all BGM stops. A cached track still playing is
            // left uninterrupted; otherwise it is restarted.
            if (this._cachedBGMName == string.Empty)
            {
                SoundManager.Instance.bgmPlayer.StopAll();
            }
            else
            {
                if (!SoundManager.Instance.bgmPlayer.IsPlaying(this._cachedBGMName))
                {
                    SoundManager.Instance.bgmPlayer.StopAll();
                    SoundManager.Instance.PlayBGM(this._cachedBGMName);
                }
            }
            SoundManager.Instance.StopSE();
        }


        public bool IsStoryPlaying()
        {
            // True while either player object is active. Only the disposal paths deactivate them.
            return _storyPlayer.gameObject.activeSelf || _storyPlayer2d.gameObject.activeSelf;
        }

        public void ForceStopStory()
        {
            // Synchronous teardown with no fade. It stops BGM outright instead of restoring the
            // cached track.
            var canvasGroup = _instance.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            var player = GetCurrentShowPlayer();
            player.DisposePrevBackGround();
            player.Dispose();
            Dispose();
            SoundManager.Instance.bgmPlayer.StopAll();
            SoundManager.Instance.StopVoice();
            SceneLoader.Instance.ReleaseAssetBundleMemory();
        }

    }
}
