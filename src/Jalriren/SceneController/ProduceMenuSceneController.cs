using UnityEngine;
using UnityEngine.UI;
using Scenes.Produce;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.UI;

namespace Jalriren.SceneController {
    public class ProduceMenuSceneController : SceneControllerBase {
        [SerializeField]
        private GameObject _selectKeyRingScreenPrefab;
        [SerializeField]
        private GameObject _sellScreenPrefab;
        [SerializeField]
        private GameObject _produceEmblemSelectScreenPrefab;
        [SerializeField]
        private GameObject _composeEmblemSelectScreenPrefab;
        [SerializeField]
        private Image _produceEmblemButtonImage;
        [SerializeField]
        private Mask _mask;

        [SerializeField]
        private CutInOut _faceSceneCutInOut;

        // 記章生成機能が利用可能になるエリア
        private const int PRODUCE_EMBLEM_AVAILABLE_AREA_CODE = 250;

        private bool _isAvailableProduceEmblem;

        public override string bgmName {
            get {
                return "shiran";
            }
        }

        protected override void Awake() {
            base.Awake();

            if (App.core.playerVO.current_area_code >= PRODUCE_EMBLEM_AVAILABLE_AREA_CODE) {
                _produceEmblemButtonImage.color = Color.white;
                _isAvailableProduceEmblem = true;
            } else {
                _produceEmblemButtonImage.color = Color.gray;
                _isAvailableProduceEmblem = false;
            }

            onBeforeEnter += () => {
                ((RectTransform)_faceSceneCutInOut.transform).anchoredPosition = new Vector2(-600f, -220f);
                _faceSceneCutInOut.GetComponent<CanvasGroup>().alpha = 0;
            };

            onEnterComplete += () => {
                if (App.core.playerVO.npcAbleToApperHome(NPC.MASTER_TYPE_4)) {
                    VoiceMasterVO.LoadVoiceAndNpcGameObject(201, 0, NPC.MASTER_TYPE_4, 1, (voice, npcPrefab) => {
                        SoundManager.Instance.PlayVoice(voice.voice_path);

                        GameObject npc = Instantiate(npcPrefab);
                        npc.transform.localScale = new Vector3(0.9f, 0.9f, 1);
                        npc.transform.SetParent(_faceSceneCutInOut.transform, false);
                        npc.GetComponentInChildren<Image>().raycastTarget = false;
                        _faceSceneCutInOut.StartFadeIn(0.4f, new Vector2(-490f, -220f));
                    });
                }
                if (!App.core.playerVO.IsUnlockTutorial(103)) {
#if !TEST
                    TutorialPlayer.Instance.SetNotTouchModal(true);
#endif
                    AppProxy.Instance.tutorialProxy.Show(103, (tutorialVO) => {
                        SavableSingleton<SortStatus>.Instance.keyRing_sort_is_ascending = false;
                        SavableSingleton<SortStatus>.Instance.keyRing_sort_type = KeyRingSortType.ID;
                        TutorialPlayer.Instance.Init(tutorialVO);
                    }, () => {
#if !TEST
                        TutorialPlayer.Instance.SetNotTouchModal(false);
#endif
                    });
                }
            };
        }

        public void OnClickProduceButton() {
            ProduceSelectKeyRingScreen screen = Instantiate(_selectKeyRingScreenPrefab).GetComponent<ProduceSelectKeyRingScreen>();
            _mask.enabled = true;
            screen.Initialize(_mask);
            ScreenManager.Open(screen, false, false);
        }
        public void OnClickSellButton() {
            ProduceSellScreen screen = Instantiate(_sellScreenPrefab).GetComponent<ProduceSellScreen>();
            _mask.enabled = true;
            screen.Initialize(_mask);
            ScreenManager.Open(screen, false, false);
        }
        public void OnClickProduceEmblemButton() {
            if (!_isAvailableProduceEmblem) {
                var areaMaster = MasterVO.Instance.AreaMasterDic[PRODUCE_EMBLEM_AVAILABLE_AREA_CODE];
                var regionMaster = MasterVO.Instance.RegionMasterDic[areaMaster.region_code];
                string message = "記章生成機能は、\n" + regionMaster.name + " " + areaMaster.name + "\nをクリアすることで解放されます。";
                WindowBase w = ConfirmWindow.Build("確認", message, null, "閉じる");
                WindowManager.OpenWithModal(w);
                return;
            }
            ProduceEmblemSelectScreen screen = Instantiate(_produceEmblemSelectScreenPrefab).GetComponent<ProduceEmblemSelectScreen>();
            _mask.enabled = true;
            screen.Initialize(_mask);
            ScreenManager.Open(screen, false, false);
        }
        public void OnClickComposeEmblemButton() {
            ComposeEmblemSelectScreen screen = Instantiate(_composeEmblemSelectScreenPrefab).GetComponent<ComposeEmblemSelectScreen>();
            _mask.enabled = true;
            screen.Initialize(_mask);
            ScreenManager.Open(screen, false, false);
        }

        public override string sceneName {
            get {
                return "Produce";
            }
        }

        public override bool ableToReturnButton {
            get {
                return true;
            }
        }

        public static void Load() {
            SceneLoader.Instance.LoadSceneAsync("Produce");
        }

        protected override void OnQuitCompleteLocal() {
            Dispose();
        }

        public override void Dispose() {
            base.Dispose();
        }
    }
}
