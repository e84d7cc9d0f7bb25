/*
 * Lets the player fill five material slots for a chosen emblem, previews the resulting rank and
 * exp, and sends the compose request. Initialize must run first: it stores the target emblem and
 * the emblem select screen, then SetData rebuilds the slot icons, and each icon opens the material
 * list screen when tapped. After the server answers, OnComposeFinished plays particles and starts
 * three coroutines that redraw both screens and show the result. A full-screen tap runs
 * SkipAnimation, which does the same steps at once. These methods share the slot list and the
 * target emblem.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Scenes.Produce;
using Scenes.Shared;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Sound;

namespace Jalriren.SceneController
{
    /// <summary>
    /// 記章合成素材選択画面
    /// </summary>
    public class ComposeEmblemSelectMaterialScreen : ScreenBase
    {
        /// <summary>
        /// Number of material slots; SetData pads the selection with nulls up to this count.
        /// </summary>
        public static int MATERIAL_MAX_NUM = 5;
        /// <summary>
        /// Playback time in seconds that the target emblem's particle must pass before the emblem
        /// select screen is redrawn.
        /// </summary>
        public static float WAIT_SECOND_FOR_MATERIAL_PARTICLE = 1.1f;
        /// <summary>
        /// Playback time in seconds that the first slot's particle must pass before the slots are
        /// cleared or the max-rank view is shown.
        /// </summary>
        public static float WAIT_SECOND_FOR_BASE_PARTICLE = 1f;

        [SerializeField]
        GameObject _selectedMaterialIconPrefab;

        [SerializeField]
        Transform _content;

        [SerializeField]
        Button _decideButton;

        [SerializeField]
        private ComposeEmblemResultModule _composeEmblemResultModule;

        [SerializeField]
        private GameObject _selectMaterialScreenPrefab;

        [SerializeField]
        private GameObject _composeResultWindowPrefab;
        
        EmblemVO _emblemVO;

        ComposeEmblemSelectScreen _selectEmblemScreen;

        /// <summary>
        /// After SetData this list is padded with nulls to at least MATERIAL_MAX_NUM entries, and a
        /// null marks an empty slot.
        /// </summary>
        List<EmblemVO> _selectedMaterialVOList = new List<EmblemVO>();

        /// <summary>
        /// Icon components in slot order, parallel to _selectedMaterialVOList; OnComposeFinished
        /// takes the material particles from them.
        /// </summary>
        List<ComposeEmblemSelectedMaterialIcon> _composeEmblemSelectedMaterialIconList = new List<ComposeEmblemSelectedMaterialIcon>();

        /// <summary>
        /// ランク最大時に非表示にするオブジェクト
        /// </summary>
        [SerializeField]
        List<GameObject> _whenRankMaxInActiveList;

        /// <summary>
        /// ランク最大時に表示するオブジェクト
        /// </summary>
        [SerializeField]
        List<GameObject> _whenRankMaxActiveList;

        [SerializeField]
        private Transform _subWindow;

        /// <summary>
        /// 合成時のSE
        /// </summary>
        [SerializeField]
        private SEContainer _composeSE;

        /// <summary>
        /// Created once and then reused, so every slot button gets the same delegate instance.
        /// </summary>
        UnityEngine.Events.UnityAction onClickMaterialIcon;

        /// <summary>
        /// Runs the callback handed to Initialize when the screen closes, or null if no callback
        /// was ever given.
        /// </summary>
        protected override System.Action onBeforeClose {
            get {
                return _returnCallback;
            }
        }

        private System.Action _returnCallback;

        public void Initialize(EmblemVO emblemVO, ComposeEmblemSelectScreen selectEmblemScreen, System.Action returnCallback = null)
        {
            if (onClickMaterialIcon == null)
            {
                onClickMaterialIcon = new UnityEngine.Events.UnityAction(OnClickMaterialIcon);
            }

            // A null argument keeps any callback stored by an earlier call instead of clearing it.
            if (returnCallback != null)
            {
                this._returnCallback = returnCallback;
            }

            _emblemVO = emblemVO;
            _selectEmblemScreen = selectEmblemScreen;
            // Starts with no materials, so every slot is empty and the preview shows a gain of
            // zero.
            SetData(new List<EmblemVO>());
        }

        public void SetData(List<EmblemVO> emblemVOs)
        {
            // The preview uses the sum of composing_exp over the given emblems, taken before the
            // list is padded; materials worth 30 and 50 preview a gain of 80.
            _composeEmblemResultModule.SetData(_emblemVO,
                emblemVOs.Sum(a => a.master.composing_exp));

            // The caller's list is kept by reference and padded in place. The loop below checks
            // emblemVOs, and it ends because that is the same list that grows to five entries.
            _selectedMaterialVOList = emblemVOs;

            while (emblemVOs.Count < MATERIAL_MAX_NUM)
            {
                _selectedMaterialVOList.Add(null);
            }

            // Removes the previous slot icons, and the icon list is cleared with them so it refers
            // only to the icons built below.
            foreach (Transform t in _content)
            {
                Destroy(t.gameObject);
            }
            _composeEmblemSelectedMaterialIconList.Clear();

            foreach (EmblemVO emblemVO in _selectedMaterialVOList)
            {
                GameObject go = Instantiate(_selectedMaterialIconPrefab) as GameObject;
                _composeEmblemSelectedMaterialIconList.Add(go.GetComponent<ComposeEmblemSelectedMaterialIcon>());
                go.transform.SetParent(_content, false);
                // A null entry shows the empty placeholder for that slot.
                go.GetComponent<ComposeEmblemSelectedMaterialIcon>().Initialize(emblemVO);
                AddOnClick(go);
            }
        }

        void AddOnClick(GameObject go)
        {
            go.GetComponent<Button>().onClick.AddListener(onClickMaterialIcon);
        }

        /// <summary>
        /// アイコンがタップされる
        /// </summary>
        public void OnClickMaterialIcon()
        {
            var screen = Instantiate(_selectMaterialScreenPrefab).GetComponent<ComposeEmblemMaterialListScreen>();

            // Candidates are owned emblems that are composing-only and not favorited, ordered with
            // the highest id first.
            var emblemVOs = App.core.playerVO.emblems.FindAll(vo => vo.master.isComposingOnly);
            emblemVOs = emblemVOs.OrderByDescending(a => a.id).ToList();
            emblemVOs = emblemVOs.Where(vo => !vo.favorited).ToList();
            // The list screen receives the candidates, the current slot list, this screen
            // component and the target emblem.
            screen.Initialize(emblemVOs, _selectedMaterialVOList, GetComponent<ComposeEmblemSelectMaterialScreen>(), _emblemVO);
            ScreenManager.Open(screen);
        }

        /// <summary>
        /// ボタン「決定」押下時の処理
        /// </summary>
        public void OnClickDecideButton()
        {
            // 式姫が装備中の条件を含んでいるかのチェック
            if (_selectedMaterialVOList.FindAll(x => x != null && x.unit_id != 0).Count != 0)
            {
                // Choosing yes runs Compose. Choosing no has a null callback, so nothing is
                // composed.
                var dialog = YesNoWindow.Build("確認", "式姫が装備中の記章を素材として選択しています。強化してよろしいですか？", () =>
                    Compose(), null, "はい", "いいえ");
                WindowManager.OpenWithModal(dialog);
            }
            else
            {
                Compose();
            }
        }

        private void Compose()
        {
            // Only filled slots contribute ids, because empty slots are null.
            var materialIds = new List<int>();
            foreach (EmblemVO emblemVO in _selectedMaterialVOList)
            {
                if (emblemVO != null)
                {
                    materialIds.Add(emblemVO.id);
                }
            }

            // 合成できないケース
            if (materialIds.Count == 0)
            {
                // No request is sent when no material is selected.
                WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "合成素材を選択してください", null, "閉じる"));
                return;
            }

            // 合成後にstatusが反映されるので、先にコピーを取っておく。
            var beforeEmblemVO = new EmblemVO();
            beforeEmblemVO.CopyFrom(_emblemVO);

            // 合成リクエスト送信
            App.proxy.emblemProxy.ComposeEmblem(_emblemVO.id, materialIds, () =>
            {
                // When this check passes, finishing waits until the voice has loaded and started
                // playing. Otherwise the animation starts at once.
                if (App.core.playerVO.npcAbleToApperHome(4))
                {
                    VoiceMasterVO.LoadVoice(203, 0, 4, voice =>
                    {
                        SoundManager.Instance.PlayVoice(voice.voice_path);
                        OnComposeFinished(beforeEmblemVO);
                    }, true);
                }
                else
                {
                    OnComposeFinished(beforeEmblemVO);
                }
            }, null);
        }

        private void OnComposeFinished(EmblemVO beforeEmblemVO)
        {
            _composeSE.PlaySE();
            // Re-fetches the emblem by id so the rest of the method sees the rank and exp after
            // composing, while the copy from Compose keeps the old values.
            _emblemVO = App.core.playerVO.emblems.Find(x => x.id == _emblemVO.id);
            // This must run before any SetData call below, because SetData with an empty list
            // clears the slots and the sum would then be zero.
            var getExp = GetSelectedMaterialsEXP();
            var goList = new List<GameObject>();
            var coroutineList = new List<Coroutine>();
            // Turns on the full-screen modal so that a tap anywhere skips the animation. goList
            // and coroutineList are filled after this point, but the handler reads them only when
            // tapped, so it sees every particle and coroutine.
            CanvasModal.Instance.raycast = true;
            CanvasModal.Instance.onClick = () =>
            {
                SkipAnimation(getExp, beforeEmblemVO, goList, coroutineList);
            };

            GameObject go;
            GameObject first = null;
            var isSetFirst = true;
            // Particle on the target emblem in the select screen. Its timing drives the redraw of
            // that screen and the final result.
            go = _selectEmblemScreen.CreateParticle();
            goList.Add(go);
            foreach (ComposeEmblemSelectedMaterialIcon equipShikigamiIcon in _composeEmblemSelectedMaterialIconList)
            {
                GameObject go2;
                // first keeps only the first slot's particle, which is null when that slot holds
                // no emblem.
                if (isSetFirst)
                {
                    first = go2 = equipShikigamiIcon.CreateParticle();
                }
                else
                {
                    go2 = equipShikigamiIcon.CreateParticle();
                }

                if (go2 != null)
                {
                    // Moves the particle out of its slot into _subWindow, so it survives when
                    // SetData destroys and rebuilds the slots.
                    go2.transform.SetParent(_subWindow);
                }

                // Null entries are added as well, and SkipAnimation destroys every entry in this
                // list.
                goList.Add(go2);
                isSetFirst = false;
            }

            // 合成先記章のパーティクルが一定時間経過したら記章選択画面を再描画する
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(go, WAIT_SECOND_FOR_MATERIAL_PARTICLE, () =>
            {
                // Runs once the target particle's playback time passes 1.1 seconds; with no
                // particle it runs at once.
                _selectEmblemScreen.SetData();
            })));

            // 素材のパーティクルが一定時間経過したら素材選択を再描画する
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(first, WAIT_SECOND_FOR_BASE_PARTICLE, () =>
            {
                // ランクが最大になった場合は表示を切り替える
                if (_emblemVO.rank >= _emblemVO.master.maxRank)
                {
                    // At max rank the slots are not rebuilt, and the max-rank objects replace
                    // them.
                    RankMax();
                }
                else
                {
                    // Below max rank, every slot is reset to empty.
                    SetData(new List<EmblemVO>());
                }
            })));
            
            // パーティクルが終わるまで待つ
            coroutineList.Add(StartCoroutine(WaitParticleCoroutine(go, () =>
            {
                // Runs when the target particle stops playing: input is unblocked and the result
                // is shown.
                CanvasModal.Instance.raycast = false;
                // An unchanged rank means only exp was gained, so a plain dialog reports it; a
                // rank change opens the before/after result window instead.
                if (beforeEmblemVO.rank == _emblemVO.rank)
                {
                    var nextExp = _emblemVO.GetRemainingEXP();
                    // A value of -1 from GetRemainingEXP drops the remaining-exp line. A value of
                    // 40 adds a second line saying 40 exp remain to the next rank.
                    var expText = nextExp == -1 ? string.Empty : $"\n次のランクまであと:{nextExp}exp";
                    var dialog = ConfirmWindow.Build("確認", $"{_emblemVO.master.name}を強化しました。\n\n獲得経験値:{getExp}exp{expText}", null, "閉じる");
                    WindowManager.OpenWithModal(dialog);
                }
                else
                {
                    // Passing 0 exp makes the preview show the new state with no gain, and SetRank
                    // then leaves the after-rank text empty.
                    _composeEmblemResultModule.SetData(_emblemVO, 0);
                    var window = Instantiate(_composeResultWindowPrefab).GetComponent<ComposeEmblemResultWindow>();
                    window.Initialize(beforeEmblemVO);
                    WindowManager.OpenWithModal(window);
                }
            })));
        }

        /// <summary>
        /// 記章のランクが最大になった時の表示切り替え
        /// </summary>
        private void RankMax()
        {
            foreach (var gameObject in _whenRankMaxInActiveList)
            {
                gameObject.SetActive(false);
            }

            foreach (var gameObject in _whenRankMaxActiveList)
            {
                gameObject.SetActive(true);
            }
        }

        // パーティクルの再生が終わるまで待つ
        private IEnumerator WaitParticleCoroutine(GameObject go, Action callback)
        {
            // With a null object there is no wait, and the callback runs inside the StartCoroutine
            // call itself.
            if (go != null)
            {
                var particleSystem = go.GetComponent<ParticleSystem>();
                yield return new WaitWhile(() => particleSystem.isPlaying);
            }

            callback();
        }

        // パーティクルの再生時間が指定時間を超えるまで待つ
        private IEnumerator WaitParticleCoroutine(GameObject go, float waitTime, Action callback)
        {
            if (go != null)
            {
                var particleSystem = go.GetComponent<ParticleSystem>();
                // With a waitTime of 1.1, the callback runs on the first frame after the
                // particle's playback time goes above 1.1 seconds.
                yield return new WaitWhile(() => particleSystem.time <= waitTime);
            }

            callback();
        }

        /// <summary>
        /// Does in one call what the three coroutines in OnComposeFinished would have done, using
        /// the exp and pre-compose copy captured there.
        /// </summary>
        public void SkipAnimation(int getExp, EmblemVO beforeEmblemVO, List<GameObject> goList, List<Coroutine> coroutineList)
        {
            // パーティクルを削除
            foreach (var go in goList)
            {
                // Stopping the coroutines alone would leave the particles on screen, so each
                // particle is destroyed immediately.
                DestroyImmediate(go);
            }
            // コルーチンを停止
            foreach (var coroutine in coroutineList)
            {
                // Stopped coroutines never run their callbacks, so each callback step is repeated
                // below, including redraws that may already have run.
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            }
            // 記章選択画面の再描画
            _selectEmblemScreen.SetData();
            // ランクが最大になった場合は表示を切り替える
            if (_emblemVO.rank >= _emblemVO.master.maxRank)
            {
                RankMax();
            }
            else
            {
                SetData(new List<EmblemVO>());
            }

            // 合成結果画面を表示
            CanvasModal.Instance.raycast = false;
            // Same branching as the final coroutine: an unchanged rank shows the exp dialog, and a
            // new rank shows the result window.
            if (beforeEmblemVO.rank == _emblemVO.rank)
            {
                var nextExp = _emblemVO.GetRemainingEXP();
                var expText = nextExp == -1 ? string.Empty : $"\n次のランクまであと:{nextExp}exp";
                var dialog = ConfirmWindow.Build("確認", $"{_emblemVO.master.name}を強化しました。\n\n獲得経験値:{getExp}exp{expText}", null, "閉じる");
                WindowManager.OpenWithModal(dialog);
            }
            else
            {
                _composeEmblemResultModule.SetData(_emblemVO, 0);
                var window = Instantiate(_composeResultWindowPrefab).GetComponent<ComposeEmblemResultWindow>();
                window.Initialize(beforeEmblemVO);
                WindowManager.OpenWithModal(window);
            }
        }

        /// <summary>
        /// Sums composing_exp over the filled slots; slots holding 30 and 50 plus three empty slots
        /// give 80.
        /// </summary>
        private int GetSelectedMaterialsEXP()
        {
            var containsEmblemVOs = _selectedMaterialVOList.FindAll(a => a != null);
            return containsEmblemVOs.Sum(a => a.master.composing_exp);
        }
    }
}
