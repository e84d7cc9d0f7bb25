/*
 * Lets the player choose up to five material key rings to feed into one base key ring, previews
 * the exp they add, sends the compose request and then plays and resolves the result animation.
 * Initialize must run first: it stores the base key ring and the parent select screen, then calls
 * SetData with an empty list, which builds five empty slot icons. Every slot click opens a
 * material selection screen that is handed this screen and the shared selection list. The decide
 * button may warn before Compose sends the chosen ids; its callback starts particle coroutines
 * that end by refreshing both screens and showing a summary, and a click on the modal canvas can
 * jump straight to that end state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using Scenes.Produce;
using Jalriren.VO;
using Jalriren.Core;
using System;
using Jalriren.Sound;

namespace Jalriren.SceneController {

    public class ProduceMaterialScreen : ScreenBase {
        /// <summary>
        /// Number of material slots; SetData pads the selection list with nulls up to this count,
        /// so the screen always shows at least this many icons.
        /// </summary>
        public static int MATERIAL_MAX_NUM = 5;

        [SerializeField]
        private GameObject _selectedMaterialIconPrefab;
        [SerializeField]
        private Transform _content;
        [SerializeField]
        private Button _decideButton;
        [SerializeField]
        private ProduceResultModule _produceResultModule;
        [SerializeField]
        private GameObject _selectMaterialScreenPrefab;
        [SerializeField]
        private GameObject _produceResultWindowPrefab;

        /// <summary>
        /// Slot-ordered selection, with null for each empty slot; it is the same list object that
        /// was last passed to SetData.
        /// </summary>
        private List<KeyRingVO> _selectedMaterialVOList = new List<KeyRingVO>();

        private KeyRingVO _keyRingVO;

        private ProduceSelectKeyRingScreen _selectKeyRingScreen;

        [SerializeField]
        private List<GameObject> _whenLevelMaxInActiveList;

        [SerializeField]
        private List<GameObject> _whenLevelMaxActiveList;

        /// <summary>
        /// Icon components in the same order as _selectedMaterialVOList; the first entry's particle
        /// is treated as the base particle in OnComposeFinished.
        /// </summary>
        private List<Scenes.Shared.ProduceSelectedMaterialIcon> _produceSelectedMaterialIconList = new List<Scenes.Shared.ProduceSelectedMaterialIcon>();

        [SerializeField]
        private Transform _subWindow;
        [SerializeField]
        private SEContainer _ningyouSE;

        /// <summary>
        /// Playback time, in seconds, that the material particle must pass before the parent select
        /// screen is refreshed.
        /// </summary>
        public static float WAIT_SECOND_FOR_MATERIAL_PARTICLE = 1.1f;

        public static float WAIT_SECOND_FOR_BASE_PARTICLE = 1f;

        /// <summary>
        /// Cached once in Initialize, so the listener added to every slot button is the same
        /// delegate instance.
        /// </summary>
        private UnityAction onClickMaterialIcon;

        private System.Action _returnCallback;

        /// <summary>
        /// Returns the callback given to Initialize, or null if none was ever given.
        /// </summary>
        protected override System.Action onBeforeClose {
            get {
                return _returnCallback;
            }
        }

        public void Initialize(KeyRingVO keyRingVO, ProduceSelectKeyRingScreen selectKeyRingScreen,System.Action returnCallback = null) {
            if (onClickMaterialIcon == null) {
                onClickMaterialIcon = OnClickMaterialIcon;
            }
            // A null argument keeps any callback stored by an earlier Initialize call instead of
            // clearing it.
            if (returnCallback != null) {
                _returnCallback = returnCallback;
            }
            _keyRingVO = keyRingVO;
            _selectKeyRingScreen = selectKeyRingScreen;
            // An empty list resets the preview to zero added exp and rebuilds five empty slots.
            SetData(new List<KeyRingVO>());
        }

        /// <summary>
        /// Computes the exp preview, pads the given list to the slot count and rebuilds one icon
        /// per entry under _content. The list is stored by reference and padded in place, so the
        /// caller's list gains the null entries.
        /// </summary>
        public void SetData(List<KeyRingVO> keyRingVOs) {
            int addExp = 0;
            foreach (KeyRingVO temp in keyRingVOs) {
                // Code 12201 adds whatever GetNextExp returns for the base key ring; any other
                // material adds its exp plus one, e.g. materials with exp 3 and 0 add
                // (3+1)+(0+1)=5.
                if (temp.key_ring_code == 12201) {
                    addExp += _keyRingVO.GetNextExp();
                } else {
                    addExp += temp.exp + 1;
                }
            }
            _produceResultModule.SetData(_keyRingVO, addExp);

            _selectedMaterialVOList = keyRingVOs;
            // The loop tests keyRingVOs but appends to _selectedMaterialVOList; both name the same
            // list, so the count grows and the loop ends once it reaches five. Longer lists are
            // left as they are.
            while (keyRingVOs.Count < MATERIAL_MAX_NUM) {
                _selectedMaterialVOList.Add(null);
            }

            // Destroy only takes effect at the end of the frame, so the old icons stay in the
            // hierarchy until then; the icon list is cleared at once so only the new icons are
            // tracked.
            foreach (Transform child in _content) {
                Destroy(child.gameObject);
            }
            _produceSelectedMaterialIconList.Clear();

            foreach (KeyRingVO vo in _selectedMaterialVOList) {
                GameObject go = Instantiate(_selectedMaterialIconPrefab);
                _produceSelectedMaterialIconList.Add(go.GetComponent<Scenes.Shared.ProduceSelectedMaterialIcon>());
                go.transform.SetParent(_content, false);
                go.GetComponent<Scenes.Shared.ProduceSelectedMaterialIcon>().Initialize(vo);
                AddOnClick(go);
            }
        }

        private void AddOnClick(GameObject go) {
            go.GetComponent<Button>().onClick.AddListener(onClickMaterialIcon);
        }

        /// <summary>
        /// Builds the candidate list for the material selection screen: key rings with the same
        /// code as the base, or of the same rarity that are material-only, or with master code
        /// 12201, excluding the base itself, newest id first.
        /// </summary>
        public void OnClickMaterialIcon() {
            ProduceSelectMaterialScreen screen = Instantiate(_selectMaterialScreenPrefab).GetComponent<ProduceSelectMaterialScreen>();

            //選択不可素材をリストから除いたあと、idの逆順でソート
            List<KeyRingVO> showKeyRingVOList =
                App.core.playerVO.keyRings.FindAll(x =>
                    (x.key_ring_code == _keyRingVO.key_ring_code || (
                        _keyRingVO.master.rarity == x.master.rarity &&
                        x.master.required_shikihime_code == KeyRingMasterVO.MATERIAL_ONLY_REQUIRED_CODE) || x.master.code == 12201) && //純金の人形
                    !(x.id == _keyRingVO.id)
                ).OrderByDescending(a => a.id).ToList();

            // Favorited key rings are never offered as materials.
            showKeyRingVOList = showKeyRingVOList.Where(vo => !vo.favorited).ToList();

            screen.Initialize(showKeyRingVOList, _selectedMaterialVOList, GetComponent<ProduceMaterialScreen>(), _keyRingVO);
            ScreenManager.Open(screen, false, false);
        }

        /// <summary>
        /// 決定ボタンを押した時の処理
        /// </summary>
        public void OnClickDecideButton() {
            // The equipped-material check comes first, so when both conditions hold only that
            // warning is shown; choosing no does nothing, and only yes composes.
            if (_selectedMaterialVOList.FindAll(x => !(x == null) && x.unit_id != 0).Count != 0) {
                //式姫装備中の人形を素材にする警告の表示
                WindowBase w = YesNoWindow.Build("確認", "式姫が装備中の人形を素材として選択しています。強化してよろしいですか？", () => {
                    Compose();
                }, null, "はい", "いいえ");
                WindowManager.OpenWithModal(w);
            } else if (_selectedMaterialVOList.FindAll(x => !(x == null) && x.level > 1).Count != 0) {
                //レベルが2以上の人形を素材にする警告の表示
                WindowBase w2 = YesNoWindow.Build("確認", "レベル2以上の人形を素材として選択しています。強化してよろしいですか？", () => {
                    Compose();
                }, null, "はい", "いいえ");
                WindowManager.OpenWithModal(w2);
            } else {
                Compose();
            }
        }

        /// <summary>
        /// 合成処理
        /// </summary>
        private void Compose() {
            //合成素材をidのリストに変換
            List<int> composedMaterialIdList = new List<int>();
            foreach (KeyRingVO keyRingVO in _selectedMaterialVOList) {
                if (keyRingVO != null) {
                    composedMaterialIdList.Add(keyRingVO.id);
                }
            }
            // Every slot is null, so no request is sent.
            if (composedMaterialIdList.Count == 0) {
                // 合成素材が未選択のときは合成処理をせず、警告を表示する
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "合成素材を選択してください", null, "閉じる"));
                return;
            }

            // Snapshot taken before the request so the pre-compose level and values survive once
            // the player's data changes; the level comparison and the result window both use it.
            KeyRingVO beforeKeyRingVO = new KeyRingVO();
            beforeKeyRingVO.CopyFrom(_keyRingVO);

            // When the NPC can appear at home, the result animation waits until its voice has
            // loaded and started; otherwise it begins right away.
            App.proxy.keyRingProxy.ComposeKeyRing(_keyRingVO.id, composedMaterialIdList, () => {
                if (App.core.playerVO.npcAbleToApperHome(NPC.MASTER_TYPE_4)) {
                    VoiceMasterVO.LoadVoice(203, 0, NPC.MASTER_TYPE_4, voice => {
                        SoundManager.Instance.PlayVoice(voice.voice_path);
                        OnComposeFinished(beforeKeyRingVO);
                    });
                } else {
                    OnComposeFinished(beforeKeyRingVO);
                }
            });
        }

        private void OnComposeFinished(KeyRingVO beforeKeyRingVO) {
            _ningyouSE.PlaySE();
            // Re-reads the base key ring by id from the player's key ring list, so the level
            // checks below compare this entry with the snapshot.
            _keyRingVO = App.core.playerVO.keyRings.Find(x => x.id == _keyRingVO.id);

            // Computed now because the base-particle callback calls SetData, which replaces the
            // selection list with empty slots.
            int getExp = GetSelectedMaterialsEXP();
            List<GameObject> goList = new List<GameObject>();
            List<Coroutine> coroutineList = new List<Coroutine>();
            // Turns on the modal canvas so clicks go to the skip handler; the last coroutine turns
            // it off again.
            Scenes.Shared.CanvasModal.Instance.raycast = true;
            Scenes.Shared.CanvasModal.Instance.onClick = () => {
                SkipAnimation(getExp, beforeKeyRingVO, goList, coroutineList);
            };
            GameObject materialParticle;
            GameObject baseParticle = null;
            bool isFirst = true;
            materialParticle = _selectKeyRingScreen.CreateParticle();
            goList.Add(materialParticle);
            // Every slot icon, empty or not, is asked for a particle; a null result is still added
            // to goList, and DestroyImmediate on null does nothing.
            foreach (Scenes.Shared.ProduceSelectedMaterialIcon produceSelectedMaterialIcon in _produceSelectedMaterialIconList) {
                GameObject go1;
                if (isFirst) {
                    baseParticle = go1 = produceSelectedMaterialIcon.CreateParticle();
                } else {
                    go1 = produceSelectedMaterialIcon.CreateParticle();
                }
                if (go1 != null) {
                    go1.transform.SetParent(_subWindow);
                }
                goList.Add(go1);
                isFirst = false;
            }
            // The three coroutines run side by side: refresh the parent screen once the material
            // particle passes 1.1 s, reset or max out this screen once the base particle passes 1
            // s, and show the summary when the material particle stops playing.
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(materialParticle, WAIT_SECOND_FOR_MATERIAL_PARTICLE, () => {
                _selectKeyRingScreen.SetData();
            })));
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(baseParticle, WAIT_SECOND_FOR_BASE_PARTICLE, () => {
                if (_keyRingVO.level >= _keyRingVO.master.max_level) {
                    LevelMax();
                } else {
                    SetData(new List<KeyRingVO>());
                }
            })));
            // A null particle makes its callback run at once, with no waiting.
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(materialParticle, () => {
                Scenes.Shared.CanvasModal.Instance.raycast = false;
                if (beforeKeyRingVO.level == _keyRingVO.level) {
                    int remainingExp = _keyRingVO.GetRemainingEXP();
                    // A remaining exp of -1 leaves out the next-level line, e.g. at max level.
                    string remainingExpMessage = remainingExp == -1 ? string.Empty : "\n次のレベルまであと:" + remainingExp + "exp";
                    ConfirmWindow w = ConfirmWindow.Build("確認", _keyRingVO.master.name + "を合成しました。\n\n獲得経験値:" + getExp + "exp" + remainingExpMessage, null, "閉じる");
                    WindowManager.OpenWithModal(w);
                } else {
                    // The level went up: the preview is reset to zero added exp and the result
                    // window receives the pre-compose snapshot.
                    _produceResultModule.SetData(_keyRingVO, 0);
                    // リザルト画面表示
                    ProduceResultWindow s = Instantiate(_produceResultWindowPrefab).GetComponent<ProduceResultWindow>();
                    s.Initialize(beforeKeyRingVO);
                    WindowManager.OpenWithModal(s);
                }
            })));
        }

        /// <summary>
        /// レベルマックスの時の表示処理
        /// </summary>
        private void LevelMax() {
            // Hides one set of objects and shows another; nothing here reverses the change.
            foreach (GameObject go in _whenLevelMaxInActiveList) {
                go.SetActive(false);
            }
            foreach (GameObject go in _whenLevelMaxActiveList) {
                go.SetActive(true);
            }
        }

        /// <summary>
        /// Waits until the particle system stops playing, then invokes the callback. The particle
        /// is expected on the given object itself, not on a child.
        /// </summary>
        private IEnumerator WaitParticleCoroutine(GameObject go, System.Action callback) {
            if (go != null) {
                ParticleSystem particleSystem = go.GetComponent<ParticleSystem>();
                yield return new WaitWhile(() => particleSystem.isPlaying);
            }
            callback.Invoke();
        }

        /// <summary>
        /// シーンに表示されているオブジェクトを破棄する
        /// アニメ上のレベル表示を全消去し、指定レベル状態で全オブジェクトを最終状態で表示する
        /// </summary>
        public void SkipAnimation(int getExp, KeyRingVO beforeKeyRingVO, List<GameObject> goList, List<Coroutine> coroutineList) {
            // Jumps to the same end state the three coroutines would reach: particles are
            // destroyed, the pending coroutines are stopped, then both screens are refreshed and
            // the summary or result window is opened.
            foreach (GameObject go in goList) {
                DestroyImmediate(go);
            }
            foreach (Coroutine coroutine in coroutineList) {
                if (coroutine != null) {
                    StopCoroutine(coroutine);
                }
            }
            _selectKeyRingScreen.SetData();

            if (_keyRingVO.level >= _keyRingVO.master.max_level) {
                LevelMax();
            } else {
                SetData(new List<KeyRingVO>());
            }
            Scenes.Shared.CanvasModal.Instance.raycast = false;
            // Same summary logic as the last coroutine in OnComposeFinished, which this skip has
            // just stopped.
            if (beforeKeyRingVO.level == _keyRingVO.level) {
                int remainingExp = _keyRingVO.GetRemainingEXP();
                string remainingExpMessage = remainingExp == -1 ? string.Empty : "\n次のレベルまであと:" + remainingExp + "exp";
                ConfirmWindow w = ConfirmWindow.Build("確認", _keyRingVO.master.name + "を合成しました。\n\n獲得経験値:" + getExp + "exp" + remainingExpMessage, null, "閉じる");
                WindowManager.OpenWithModal(w);
            } else {
                _produceResultModule.SetData(_keyRingVO, 0);
                // リザルト画面表示
                ProduceResultWindow s = Instantiate(_produceResultWindowPrefab).GetComponent<ProduceResultWindow>();
                s.Initialize(beforeKeyRingVO);
                WindowManager.OpenWithModal(s);
            }
        }

        private int GetSelectedMaterialsEXP() {
            var vos = _selectedMaterialVOList.FindAll(a => a != null);
            // Sum of exp plus one per selected material, e.g. exp 10 and 0 give 10+0+2=12; code
            // 12201 gets no special case here, unlike the preview in SetData.
            return vos.Sum(a => a.exp) + (vos.FindAll(a => a != null).Count);
        }

        /// <summary>
        /// Waits until the particle's playback time goes past waitTime seconds, then invokes the
        /// callback.
        /// </summary>
        private IEnumerator WaitParticleCoroutine(GameObject go, float waitTime, System.Action callback) {
            if (go != null) {
                ParticleSystem particleSystem = go.GetComponent<ParticleSystem>();
                yield return new WaitWhile(() => particleSystem.time <= waitTime);
            }
            callback.Invoke();
        }
    }
}
