/*
 * Plays a sequence of stories, each a list of scenes, as typewriter-style dialogue with one
 * standing character. Initialize shows the first scene's character and starts typing. Each click
 * either completes the line being typed or advances to the next scene. After a story's last scene
 * it moves to the next story, and it calls onComplete once the stories run out.
 * _currentSpeakCoroutine serves as the "still typing" flag that decides what a click does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.Sound;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class GachaStoryPlayer : MonoBehaviour
	{
		[SerializeField]
		GameObject _standingCharacterPrefab;
		[SerializeField]
		Transform _faceScene;
		[SerializeField]
		Text _serifText;
		[SerializeField]
		Text _nameText;
		[SerializeField]
		GameObject _nextIconGO;
		[SerializeField]
		SEContainer _pageSE;

		List<StoryVO> _storyVOs;
		/// <summary>
		/// Maps a scene's face_scene_asset_bundle_path to its loaded GameObject; Initialize
		/// replaces this empty default with the caller's dictionary.
		/// </summary>
		Dictionary<string, GameObject> _assetBundleNameToGameObject = new Dictionary<string, GameObject> ();
		int _currentStoryIndex;
		int _currentSceneIndex;
		StandingCharacter _currentStandingCharacter;
		Coroutine _currentSpeakCoroutine;
		Action _onComplete;

		/// <summary>
		/// Seconds to wait after each ordinary character while typing.
		/// </summary>
		float INTERVAL_DEFAULT = 0.02f;

		/// <summary>
		/// Returns null once _currentStoryIndex runs past the list, which is how ProceedStory
		/// detects the end.
		/// </summary>
		StoryVO currentStoryVO {
			get {
				if (_storyVOs != null && _currentStoryIndex < _storyVOs.Count) {
					return _storyVOs [_currentStoryIndex];
				} else {
					return null;
				}
			}
		}

		SceneVO currentSceneVO {
			get {
				if (currentStoryVO != null && _currentSceneIndex < currentStoryVO.sceneVOs.Count) {
					return currentStoryVO.sceneVOs [_currentSceneIndex];
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Gives null when the path is not in the dictionary; currentSceneVO must be non-null here,
		/// because its path is read directly.
		/// </summary>
		GameObject currentFaceSceneGameObject {
			get {
				GameObject fsGO = null;
				_assetBundleNameToGameObject.TryGetValue (currentSceneVO.face_scene_asset_bundle_path, out fsGO);
				return fsGO;
			}
		}

		bool isLastStory {
			get {
				return _currentStoryIndex == _storyVOs.Count - 1;
			}
		}

		/// <summary>
		/// Uses &gt;= so an index already past the end also counts as the last scene.
		/// </summary>
		bool isLastScene {
			get {
				return _currentSceneIndex >= currentStoryVO.sceneVOs.Count - 1;
			}
		}

		/// <summary>
		/// Starts from the current indices, which are 0 on a fresh component. The first story needs
		/// at least one scene, because currentSceneVO is read without a null check.
		/// </summary>
		public void Initialize (List<StoryVO> storyVOs, Dictionary<string, GameObject> assetBundleNameToGameObject, Action onComplete)
		{
			_storyVOs = storyVOs;
			_assetBundleNameToGameObject = assetBundleNameToGameObject;
			_onComplete = onComplete;
			_currentSpeakCoroutine = null;
			_nextIconGO.SetActive (false);

			_currentStandingCharacter = Instantiate<GameObject> (_standingCharacterPrefab).GetComponent<StandingCharacter> ();
			_currentStandingCharacter.Initialize (currentSceneVO.name, currentFaceSceneGameObject, currentSceneVO.inverse_kind);
			_currentStandingCharacter.transform.SetParent (_faceScene, false);
			_currentStandingCharacter.FadeIn ();

			_currentSpeakCoroutine = StartCoroutine (SpeakCoroutine ());
		}

		/// <summary>
		/// While text is still typing, a click only completes the line; the following click
		/// advances.
		/// </summary>
		public void OnPointerClick ()
		{
			if (_currentSpeakCoroutine != null) {
				StopSpeaking ();
			} else {
				ProceedScene ();
			}
		}

		IEnumerator SpeakCoroutine ()
		{
			// A null name leaves the previous speaker's name on screen.
			if (currentSceneVO.name != null) {
				_nameText.text = currentSceneVO.name;
			}
			_nextIconGO.SetActive (false);
			if (currentSceneVO.message != null) {
				_serifText.text = string.Empty;
				// Clears the line and waits 0.4 seconds before the first character appears.
				yield return new WaitForSeconds (0.4f);
				var message = currentSceneVO.message;
				for (var i = 0; i < message.Length; i++) {
					var c = message [i];
					_serifText.text = _serifText.text + c;
					// Pauses 0.3 seconds after '、' and 0.5 after '。'. If the text so far ends with
					// '？' plus a newline, 0.5 more is added, so that newline waits 0.02 + 0.5 =
					// 0.52 seconds.
					var interval = INTERVAL_DEFAULT;
					switch (c) {
					case '、':
						interval = 0.3f;
						break;
					case '。':
						interval = 0.5f;
						break;
					}
					if (_serifText.text.EndsWith ("？\n")) {
						interval += 0.5f;
					}
					yield return new WaitForSeconds (interval);
				}
				// Reaching the end of the message goes through StopSpeaking, which shows the whole
				// text and the next icon, the same as a click mid-line.
				StopSpeaking ();
			}
			_currentSpeakCoroutine = null;
		}

		void StopSpeaking ()
		{
			if (_currentSpeakCoroutine != null) {
				StopCoroutine (_currentSpeakCoroutine);
				_currentSpeakCoroutine = null;
				// Replaces the partly typed text with the whole message.
				_serifText.text = currentSceneVO.message;
				_nextIconGO.SetActive (true);
			}
		}

		void ProceedStory ()
		{
			// Moves to the first scene of the next story; past the last story, onComplete runs and
			// nothing more is shown.
			_currentStoryIndex ++;
			_currentSceneIndex = 0;
			if (currentStoryVO == null) {
				_onComplete ();
				return;
			}
			// If the new story has no scenes, neither the character update nor typing starts.
			if (currentSceneVO != null) {
				_currentStandingCharacter.Initialize (currentSceneVO.name, currentFaceSceneGameObject, currentSceneVO.inverse_kind);
				_currentStandingCharacter.FadeIn ();
				_currentSpeakCoroutine = StartCoroutine (SpeakCoroutine ());
			}
		}

		void ProceedScene ()
		{
			// The page sound plays on every advance, including the one that ends the last story.
			_pageSE.PlaySE ();
			if (isLastScene) {
				ProceedStory ();
			} else {
				_currentSceneIndex ++;
				if (currentSceneVO != null) {
					_currentSpeakCoroutine = StartCoroutine (SpeakCoroutine ());
				}
			}
		}
	}

}
