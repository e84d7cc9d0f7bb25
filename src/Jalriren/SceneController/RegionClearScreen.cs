/*
 * Plays the region-clear sequence. Initialize fills in the cleared region's name and description
 * and, when a next region exists, its description. It also hides the stamp, the next labels, the
 * arrow and the close button, remembers and stops the current BGM, and starts loading the
 * character face. The later steps are chained by method name through Invoke and one coroutine:
 * setEndIcon either runs SpecialClearScreen for a last-chapter region or plays the stamp, and then
 * setNextStory, setNext and setNextArrow reveal the next-story label and the close button. OnClose
 * runs the caller's callback, restarts the remembered BGM and returns from the screen.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.UI;
using Jalriren.VO;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
    public class RegionClearScreen : ScreenBase {

        /// <summary>
        /// Delays and tween durations in seconds; END_ICON_ANIM and NEXT_STORY serve both as Invoke
        /// delays and as animation lengths.
        /// </summary>
        private const float SLIDE_CHARCTER = 0.5f;
        private const float END_ICON_ANIM = 1f;
        private const float NEXT_STORY    = 0.5f;
        private const float NEXT_END_WAIT = 0.5f;
        
		[SerializeField]
		private Text _clearRegion;
		[SerializeField]
		private Text _clearStory;
		[SerializeField]
		private Text _nextStory;
		[SerializeField]
		private GameObject _nextArrowGO;
        [SerializeField]
		private GameObject _nextTextGO;
		[SerializeField]
        private GameObject _nextStoryGO;
		[SerializeField]
		private GameObject _clearStampGO;
		[SerializeField]
		private GameObject _closeButtonGO;
        [SerializeField]
        private Transform _characterParent;
		[SerializeField]
		private GameObject _specialClearScreen;
				
		[SerializeField]
		SEContainer _eyeCatchSE;
		[SerializeField]
		SEContainer _stampSE;

		/// <summary>
		/// Set by Initialize and invoked by OnClose before the BGM is restored.
		/// </summary>
		System.Action _onClose;
        bool _isEndChapter = false;
		/// <summary>
		/// True when nextRegionCode has no master entry; setNextStory and setNext then skip their
		/// animations and fall through to setNextArrow.
		/// </summary>
		bool _noNext = false;
		/// <summary>
		/// Captured before StopBGM in Initialize so OnClose can restart the same track.
		/// </summary>
		string _bgmName;

		public void Initialize(int regionCode, int nextRegionCode, System.Action onClose) {

			// Must be read before StopBGM further down, or the name of the track to restore would
			// be gone.
			_bgmName = Core.SoundManager.Instance.bgmPlayer.playingBGMName;

			// regionCode must exist in regionMasterDic; the indexer throws otherwise, before any
			// UI is reset.
			var vo = Core.App.core.regionMasterDic[regionCode];
            _clearRegion.text = vo.name;
			_clearStory.text = vo.description;

			// With no next region, _nextStory keeps whatever text it had and only _noNext is set.
			if (!Core.App.core.regionMasterDic.ContainsKey(nextRegionCode)) {
				_noNext = true;
			} else {
				_nextStory.text = Core.App.core.regionMasterDic[nextRegionCode].description;
				_noNext = false;
			}

			_clearStampGO.SetActive(false);
			_nextTextGO.SetActive(false);
			_nextArrowGO.SetActive(false);
			_closeButtonGO.SetActive(false);
			_specialClearScreen.SetActive(false);

			// Zero width collapses both panels so setNextStory and setNext can grow them with
			// sizeDeltaTo; the heights 28 and 30 match their tween targets.
			_nextStoryGO.transform.GetRectTransform().sizeDelta = new Vector2(0, 28);
			_nextTextGO.transform.GetRectTransform().sizeDelta = new Vector2(0, 30);

			_isEndChapter = vo.last_chapter;

			_onClose = onClose;

            setCharcterImage(vo.shikihime_code);

			_eyeCatchSE.PlaySE();


			Core.App.sceneLoader.DisableAllBackground();
			Core.SoundManager.Instance.StopBGM();
        }

        /// <summary>
        /// Resolves the face asset path from npcMasterDic first, falling back to the shikihime
        /// appearance code; it then loads the asset asynchronously.
        /// </summary>
        private void setCharcterImage(int shikihimeCode) {

            string path;

            if (Core.App.core.npcMasterDic.ContainsKey(shikihimeCode)) {

                path = Core.App.core.npcMasterDic[shikihimeCode].FaceScenePath(1);

            } else {

                ShikihimeMasterVO _shikihimeMasterVO = MasterVO.Instance.ShikihimeMasterDic[shikihimeCode];
                string imageName = UnitVO.GetImageNameFromAppearanceCode(_shikihimeMasterVO.appearance_code);
                path = AssetBundlePaths.face_scene_path + imageName;
            }

			// The CutInOut is snapped off-screen to x -1024, its old children are cleared, and the
			// new face is parented with raycasts off so it cannot block input; it then slides to x
			// -300 over SLIDE_CHARCTER seconds.
			SceneLoader.Instance.LoadAssetBundleAsync(path, (asset) => {

				var cutIn = _characterParent.GetComponent<CutInOut>();

				cutIn.FadeOutNoTime(new Vector2(-1024f, -140));
				cutIn.ClearChild();

                var faceScreen = UnityEngine.Object.Instantiate((GameObject)asset);
                faceScreen.transform.SetParent(_characterParent, false);
                faceScreen.GetComponentInChildren<Image>().raycastTarget = false;

				cutIn.StartFadeIn(SLIDE_CHARCTER, new Vector2(-300, -140), true);

			});

			// Scheduled whether or not the asset has loaded; setNextArrow later logs an error if
			// no child arrived under _characterParent.
			Invoke("setEndIcon",NEXT_STORY);
        }

		 

		private void setEndIcon() {

			if (_isEndChapter) {

				_specialClearScreen.SetActive(true);
				var SCS = _specialClearScreen.GetComponent<SpecialClearScreen>();

				var regionName = _clearRegion.text;
				// Keeps the region name up to and including the first 編; if it is absent, IndexOf
				// gives -1 and Substring(0, 0) yields an empty chapter name.
				int index = regionName.IndexOf("編");
				regionName = regionName.Substring(0, index+1);
				// SpecialClearScreen calls back when its own timed sequence ends, and setNextStory
				// follows END_ICON_ANIM seconds later.
				SCS.Initialize(regionName, () => {
					Invoke("setNextStory", END_ICON_ANIM);

				});

			} else {
				StartCoroutine(PushStamp());

			}

		}

		private void setNextStory() {

			if (!_noNext) {
				// Width estimate of 32 units per character plus 15 padding; a 10-character
				// description gives 335, placed at x 968 - 335 = 633 so the right edge stays at
				// 968.
				var textWidth = _nextStory.text.Length * 32 + 15;

				((RectTransform)_nextStoryGO.transform).anchoredPosition = new Vector2(968 - textWidth,-225);

				_nextStoryGO.transform.GetRectTransform().sizeDeltaTo(NEXT_STORY, new Vector2(textWidth, 28), GoEaseType.Linear);
				Invoke("setNext", END_ICON_ANIM);
			} else {
				setNext();
			}

		}

        private void setNext() {

			if (!_noNext) {
				_nextTextGO.SetActive(true);

				_nextTextGO.transform.GetRectTransform().sizeDeltaTo(NEXT_STORY, new Vector2(115, 30), GoEaseType.Linear);
				Invoke("setNextArrow", NEXT_STORY);
			} else {
				setNextArrow();
			}
		}

        private void setNextArrow() {
            _nextArrowGO.SetActive(true);
            _closeButtonGO.SetActive(true);

            if (_characterParent.childCount == 0) {
                Debug.LogError("画像が読み込まれていません");
            }
        }

		/// <summary>
		/// The stamp shrinks from 10x scale over 0.9s, then bumps to 1.2x over 0.1s with its sound,
		/// and then the next-story step starts.
		/// </summary>
		IEnumerator PushStamp () {

			_clearStampGO.SetActive(true);
			_clearStampGO.transform.scaleFrom(0.9f, new Vector3(10f, 10f, 0f), false);
			yield return new WaitForSeconds(0.9f);
			_clearStampGO.transform.scaleTo(0.1f, new Vector3(1.2f, 1.2f, 0f), GoEaseType.Linear, false);
			_stampSE.PlaySE();
			yield return new WaitForSeconds(0.1f);
			setNextStory();

		}

        /// <summary>
        /// The callback runs before the BGM restart, the overlay exit and ScreenManager.Return.
        /// </summary>
        public void OnClose() {

            if (_onClose != null) {
                _onClose();
            }

			Core.SoundManager.Instance.PlayBGM(_bgmName);

			Core.App.sceneLoader.EnterOverlay(false);
			ScreenManager.Return();
        }

    }

}
