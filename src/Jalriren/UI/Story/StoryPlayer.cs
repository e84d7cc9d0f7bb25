/*
 * Drives a story from its list of SceneVO records. Initialize stores the story, the loaded assets
 * and the callbacks, then shows scene 0. ShowScene is the single entry point: it sets the current
 * index, then either handles a command scene or shows a normal one and starts typing its message.
 * Taps, choice buttons, the name input and the sleep coroutine all continue by calling ShowScene
 * with the next index or a label's index. _isWaiting blocks taps during those pauses, and running
 * past the last scene calls End, which fires the end callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.UI.Story
{
    /// <summary>
    /// ストーリー（シーンの並び）を再生する。背景・立ち絵・記号・BGM・SE・ボイスを出し、セリフを一文字ずつ表示する。
    /// タップで表示中のセリフを全部出し、もう一度のタップで次のシーンへ進む。
    /// /goto はラベルへ飛び、/case は選択肢、/input は名前の入力、/sleep は待ち。
    /// </summary>
    public class StoryPlayer : MonoBehaviour
    {
        [SerializeField]
        RawImage _backGround;
        [SerializeField]
        Transform _faceSceneLeft;
        [SerializeField]
        Transform _faceSceneCenter;
        [SerializeField]
        Transform _faceSceneRight;
        [SerializeField]
        RawImage _symbolImage;
        [SerializeField]
        Text _nameText;
        [SerializeField]
        Text _serifText;
        [SerializeField]
        GameObject _nextIconGO;
        [SerializeField]
        GameObject _inputGO;
        [SerializeField]
        InputField _inputField;
        [SerializeField]
        Transform _choiceParent;
        [SerializeField]
        GameObject _choiceButtonPrefab;

        /// <summary>
        /// 普通の文字の後の待ち秒数
        /// </summary>
        const float INTERVAL_DEFAULT = 0.03f;
        const float SHAKE_DURATION = 0.5f;
        const string PLAYER_NAME_TAG = "(player)";

        StoryVO _storyVO;
        /// <summary>
        /// Loaded assets keyed by asset bundle name, read through FindAsset for backgrounds,
        /// symbols and face prefabs.
        /// </summary>
        Dictionary<string, UnityEngine.Object> _assetBundles;
        bool _is2d;
        Action _onEnd;
        /// <summary>
        /// Receives the entered name and a resume action; the story stays waiting with the input
        /// hidden until resume is called.
        /// </summary>
        Action<string, Action> _inputCallback;

        int _currentSceneIndex;
        /// <summary>
        /// Non-null only while a message is still typing; OnPointerClick uses this to choose
        /// between finishing the text and advancing.
        /// </summary>
        Coroutine _currentSpeakCoroutine;
        /// <summary>
        /// 入力・選択・待ちの間はタップで進まない
        /// </summary>
        bool _isWaiting;
        /// <summary>
        /// One face object per position kind, so a new face replaces only the one at its own
        /// position.
        /// </summary>
        readonly Dictionary<int, GameObject> _faceSceneGOs = new Dictionary<int, GameObject>();
        readonly List<GameObject> _choiceGOs = new List<GameObject>();

        SceneVO currentSceneVO
        {
            get
            {
                // Null when no story is set or the index has passed the last scene; ShowScene
                // treats that as the end.
                if (_storyVO != null && _currentSceneIndex < _storyVO.sceneVOs.Count)
                {
                    return _storyVO.sceneVOs[_currentSceneIndex];
                }
                return null;
            }
        }

        public void Initialize(StoryVO storyVO, Dictionary<string, UnityEngine.Object> assetBundles, bool is2d, Action onEnd, Action<string, Action> inputCallback)
        {
            _storyVO = storyVO;
            _assetBundles = assetBundles;
            _is2d = is2d;
            _onEnd = onEnd;
            _inputCallback = inputCallback;
            _isWaiting = false;
            // Reset here because an earlier story may have left the icon, the input panel or the
            // symbol visible.
            _nextIconGO.SetActive(false);
            _inputGO.SetActive(false);
            _symbolImage.gameObject.SetActive(false);
            ShowScene(0);
        }

        public void OnPointerClick()
        {
            if (_storyVO == null || _isWaiting)
            {
                return;
            }
            // A running coroutine means the text is still typing, so the click completes it
            // instead of moving on.
            if (_currentSpeakCoroutine != null)
            {
                StopSpeaking();
            }
            else
            {
                ShowScene(_currentSceneIndex + 1);
            }
        }

        /// <summary>
        /// 名前入力の決定。入力された名前を渡し、受け付けられたら続きを再生する。
        /// </summary>
        public void OnClickInputDecideButton()
        {
            // An empty name leaves the input panel open and changes nothing.
            var name = _inputField.text;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            _inputGO.SetActive(false);
            Action resume = () =>
            {
                // Runs while _currentSceneIndex still points at the input scene, so only later
                // scenes get the name.
                ReplacePlayerName(name);
                _isWaiting = false;
                ShowScene(_currentSceneIndex + 1);
            };
            if (_inputCallback != null)
            {
                _inputCallback(name, resume);
            }
            else
            {
                resume();
            }
        }

        /// <summary>
        /// スキップ。まだ答えていない入力（ゲーム開始のストーリーの名前）があれば、それを尋ねるシーン（入力の前）まで
        /// 飛ばして入力を出し、true を返す（入力は飛ばせない）。無ければ false（ストーリーを終える）。
        /// </summary>
        public bool SkipToInput()
        {
            // Searches from the current scene onward, so an input already passed is not found.
            int index = _storyVO == null ? -1 : _storyVO.sceneVOs.FindIndex(_currentSceneIndex, sceneVO => sceneVO.command == SceneVO.COMMAND_INPUT);
            // The current scene being the input with its panel hidden means the name was already
            // submitted, so there is nothing left to skip to.
            if (index < 0 || (index == _currentSceneIndex && !_inputGO.activeSelf))
            {
                return false;
            }
            // When the input is ahead, typing and sleeping stop and choices are dropped. The scene
            // before the input is shown with its full text at once, then the input opens over that
            // text. When the current scene is the open input, nothing changes and true is still
            // returned.
            if (index > _currentSceneIndex)
            {
                StopAllCoroutines();
                _currentSpeakCoroutine = null;
                ClearChoices();
                ShowScene(index - 1);
                StopSpeaking();
                ShowScene(index);
            }
            return true;
        }

        /// <summary>
        /// 表示中の背景を外す（背景のアセットバンドルを解放する前に呼ぶ）
        /// </summary>
        public void DisposePrevBackGround()
        {
            _backGround.texture = null;
        }

        public void Dispose()
        {
            // Stops typing and sleeping before references are cleared. The background texture is
            // left in place; DisposePrevBackGround clears it.
            StopAllCoroutines();
            _currentSpeakCoroutine = null;
            foreach (var faceSceneGO in _faceSceneGOs.Values)
            {
                Destroy(faceSceneGO);
            }
            _faceSceneGOs.Clear();
            ClearChoices();
            _symbolImage.texture = null;
            _serifText.text = string.Empty;
            _nameText.text = string.Empty;
            _storyVO = null;
            _assetBundles = null;
            _onEnd = null;
            _inputCallback = null;
        }

        void ShowScene(int index)
        {
            // Set first so currentSceneVO, the command handlers and later callbacks all see the
            // new index.
            _currentSceneIndex = index;
            var sceneVO = currentSceneVO;
            if (sceneVO == null)
            {
                End();
                return;
            }

            switch (sceneVO.command)
            {
                case SceneVO.COMMAND_GOTO:
                    // A missing label resolves to Count, so the recursive call ends the story.
                    ShowScene(FindLabelIndex(sceneVO.goto_label));
                    return;
                case SceneVO.COMMAND_CASE:
                    ShowChoices(sceneVO.command_option);
                    return;
                case SceneVO.COMMAND_INPUT:
                    _isWaiting = true;
                    _inputField.text = string.Empty;
                    _inputGO.SetActive(true);
                    return;
                case SceneVO.COMMAND_SLEEP:
                    // The sleep length is the first option parsed as a float, or 0 when there are
                    // no options.
                    StartCoroutine(SleepCoroutine(sceneVO.command_option.Count > 0 ? float.Parse(sceneVO.command_option[0]) : 0f));
                    return;
            }

            if (!string.IsNullOrEmpty(sceneVO.bgm_name))
            {
                SoundManager.Instance.PlayBGM(sceneVO.bgm_name);
            }
            if (!string.IsNullOrEmpty(sceneVO.se_name))
            {
                SoundManager.Instance.PlaySE(sceneVO.se_name);
            }
            // The voice is looked up by story code and this scene's index; a scene without a voice
            // plays nothing.
            var voicePath = StoryCodeAndSceneIndexToVoiceMap.GetVoicePath(_storyVO.code, index);
            if (voicePath != null)
            {
                SoundManager.Instance.PlayVoice(voicePath);
            }

            // A scene without a background keeps the previous one, while the symbol below is
            // cleared and hidden when missing.
            var backGround = FindAsset(sceneVO.background_asset_bundle_path) as Texture;
            if (backGround != null)
            {
                _backGround.texture = backGround;
            }
            SetFaceScene(sceneVO);
            var symbol = FindAsset(sceneVO.symbol_asset_bundle_path) as Texture;
            _symbolImage.texture = symbol;
            _symbolImage.gameObject.SetActive(symbol != null);

            // Shakes this whole player for SHAKE_DURATION with a shake vector of 10 on x and y.
            if (sceneVO.effect_type == SceneVO.EFFECT_TYPE_SHAKE)
            {
                Go.to(transform, SHAKE_DURATION, new GoTweenConfig().shake(new Vector3(10f, 10f), GoShakeType.Position));
            }

            _currentSpeakCoroutine = StartCoroutine(SpeakCoroutine(sceneVO));
        }

        IEnumerator SpeakCoroutine(SceneVO sceneVO)
        {
            // The name and font size are set before typing starts; the next icon stays hidden
            // until the message is complete.
            _nameText.text = sceneVO.name ?? string.Empty;
            _serifText.fontSize = FontSize(sceneVO.font_size);
            _nextIconGO.SetActive(false);
            _serifText.text = string.Empty;
            var message = sceneVO.message ?? string.Empty;
            foreach (var c in message)
            {
                _serifText.text += c;
                // For "はい、そう。" the waits are 0.03, 0.03, 0.3, 0.03, 0.03 and 0.5, about 0.92 s in
                // all; every character, including the last, is followed by its wait.
                var interval = INTERVAL_DEFAULT;
                // Longer pause after punctuation.
                switch (c)
                {
                    case '、':
                        interval = 0.3f;
                        break;
                    case '。':
                        interval = 0.5f;
                        break;
                }
                yield return new WaitForSeconds(interval);
            }
            // Reached at the natural end of typing; it clears the handle and shows the next icon
            // just as a tap would.
            StopSpeaking();
        }

        /// <summary>
        /// Used both when typing finishes and when a tap cuts it short; it needs a current scene
        /// because it reads that scene's message.
        /// </summary>
        void StopSpeaking()
        {
            if (_currentSpeakCoroutine != null)
            {
                StopCoroutine(_currentSpeakCoroutine);
                _currentSpeakCoroutine = null;
            }
            // Restores the full message in case typing was cut short.
            _serifText.text = currentSceneVO.message ?? string.Empty;
            _nextIconGO.SetActive(true);
        }

        IEnumerator SleepCoroutine(float seconds)
        {
            // Blocks taps for the whole wait, then moves on by itself.
            _isWaiting = true;
            yield return new WaitForSeconds(seconds);
            _isWaiting = false;
            ShowScene(_currentSceneIndex + 1);
        }

        /// <summary>
        /// 選択肢を出す。選んだ選択肢と同じラベルのシーンへ進む。
        /// </summary>
        void ShowChoices(List<string> choices)
        {
            // Taps are blocked until a choice is picked; old buttons go first so repeated choice
            // scenes don't stack.
            _isWaiting = true;
            ClearChoices();
            foreach (var choice in choices)
            {
                // Copied per iteration so each button's closure keeps its own label. The same
                // string is shown on the button and used as the jump label.
                var label = choice;
                var choiceGO = Instantiate(_choiceButtonPrefab);
                choiceGO.transform.SetParent(_choiceParent, false);
                choiceGO.GetComponentInChildren<Text>().text = label;
                choiceGO.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // A label with no matching scene ends the story.
                    ClearChoices();
                    _isWaiting = false;
                    ShowScene(FindLabelIndex(label));
                });
                _choiceGOs.Add(choiceGO);
            }
        }

        void ClearChoices()
        {
            foreach (var choiceGO in _choiceGOs)
            {
                Destroy(choiceGO);
            }
            _choiceGOs.Clear();
        }

        /// <summary>
        /// 話し手の位置の立ち絵を差し替える。位置の無いシーンは立ち絵をそのままにする。
        /// </summary>
        void SetFaceScene(SceneVO sceneVO)
        {
            // Position kinds other than left, center and right leave every face as it is.
            var parent = FaceScenePosition(sceneVO.position_kind);
            if (parent == null)
            {
                return;
            }
            GameObject prevGO;
            // The old face at this position is destroyed even when the new prefab is missing,
            // which leaves the position empty.
            if (_faceSceneGOs.TryGetValue(sceneVO.position_kind, out prevGO))
            {
                Destroy(prevGO);
                _faceSceneGOs.Remove(sceneVO.position_kind);
            }
            // _is2d picks which of the two face prefab paths is loaded.
            var path = _is2d ? sceneVO.face_scene_2d_asset_bundle_path : sceneVO.face_scene_asset_bundle_path;
            var prefab = FindAsset(path) as GameObject;
            if (prefab == null)
            {
                return;
            }
            var faceSceneGO = Instantiate(prefab);
            faceSceneGO.transform.SetParent(parent, false);
            if (sceneVO.inverse_kind == SceneVO.INVERSE_KIND_ON)
            {
                // A negative x scale mirrors the face horizontally.
                faceSceneGO.transform.localScale = new Vector3(-1f, 1f, 1f);
            }
            _faceSceneGOs[sceneVO.position_kind] = faceSceneGO;
        }

        Transform FaceScenePosition(int positionKind)
        {
            switch (positionKind)
            {
                case SceneVO.POSITION_KIND_L:
                    return _faceSceneLeft;
                case SceneVO.POSITION_KIND_C:
                    return _faceSceneCenter;
                case SceneVO.POSITION_KIND_R:
                    return _faceSceneRight;
                default:
                    return null;
            }
        }

        static int FontSize(int fontSize)
        {
            switch (fontSize)
            {
                case SceneVO.SERIF_FONT_SMALL:
                    return SceneVO.SERIF_SIZE_SMALL;
                case SceneVO.SERIF_FONT_BIG:
                    return SceneVO.SERIF_SIZE_BIG;
                default:
                    return SceneVO.SERIF_SIZE_MEDIUM;
            }
        }

        /// <summary>
        /// ラベルのシーンの添字。無ければ最後の次（ストーリーの終わり）。
        /// </summary>
        int FindLabelIndex(string label)
        {
            // When labels repeat, the first scene with that label wins.
            int index = _storyVO.sceneVOs.FindIndex(sceneVO => sceneVO.label == label);
            return index < 0 ? _storyVO.sceneVOs.Count : index;
        }

        UnityEngine.Object FindAsset(string assetBundleName)
        {
            UnityEngine.Object asset;
            // An empty name, no asset table or an unknown name all give null. Callers cast with
            // as, so an asset of the wrong type also counts as missing.
            if (string.IsNullOrEmpty(assetBundleName) || _assetBundles == null || !_assetBundles.TryGetValue(assetBundleName, out asset))
            {
                return null;
            }
            return asset;
        }

        /// <summary>
        /// 名前の入力より後のシーンの (player) を入力された名前にする
        /// </summary>
        void ReplacePlayerName(string name)
        {
            // Edits the shared StoryVO in place. For example, "(player)さん" with the name "ABC"
            // becomes "ABCさん" in every later scene's name and message.
            for (var i = _currentSceneIndex + 1; i < _storyVO.sceneVOs.Count; i++)
            {
                var sceneVO = _storyVO.sceneVOs[i];
                if (sceneVO.name != null) sceneVO.name = sceneVO.name.Replace(PLAYER_NAME_TAG, name);
                if (sceneVO.message != null) sceneVO.message = sceneVO.message.Replace(PLAYER_NAME_TAG, name);
            }
        }

        void End()
        {
            _nextIconGO.SetActive(false);
            // Cleared before the call, so a second End, including one made from inside the
            // callback, does nothing.
            var onEnd = _onEnd;
            _onEnd = null;
            if (onEnd != null)
            {
                onEnd();
            }
        }
    }
}
