/*
 * Runs a single-player battle scene from entry to the return map. Three static loaders (area,
 * speed run, hunting) chain proxy calls that enter the battle mode, open a channel for the current
 * battle id and start the solo battle, then load this scene and set the time scale from the speed
 * setting. Each frame, Update polls the current solo battle: it locks the suspend menu when the
 * battle reports it cannot pause, and opens the result window when the battle ends. Suspend and
 * Resume bracket every menu, toggling time scale and the _isSuspended flag that Update checks
 * first. ReturnMapScene, passed to the result window and also reached by surrender, picks the map
 * to reload from the battle's area code, speed run or hunting data.
 */
using Jalriren.Battle;
using Jalriren.Battle.UI;
using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.Effect;
using Jalriren.VO;

using System;
using System.Collections;
using UnityEngine;

namespace Jalriren.SceneController
{
    // ソロ専用
    public class SoloBattleScene : SceneControllerBase
    {
        [SerializeField] private BattleUIManager      uiManager;
        [SerializeField] private BattleUnitManager    unitManager;

        [SerializeField] private Scenes.ExpeditionMenu.Battle.BuffIconAsset iconAsset;

        [SerializeField] private SoloSuspendMenu     suspendMenu;
        [SerializeField] private StopAutoRepeatMenu  stopAutoRepeatMenu;

        [SerializeField] private Scenes.ExpeditionMenu.Result.BattleResultWindow resultWindow;
        [SerializeField] private Loading             loading;

        /// <summary>
        /// Set true in OnEnable and cleared as soon as the battle ends, so Update stops calling
        /// OnEnterFrame and the end-of-battle branch runs only once.
        /// </summary>
        private bool inSoloBattle;
        /// <summary>
        /// Cleared on the first CANNOT_PAUSE status and set again only in OnEnable. While it is
        /// false, both menu-opening methods return early and OnApplicationPause defers to the base
        /// handler.
        /// </summary>
        private bool ableToOpenSuspendMenu = true;

        /// <summary>
        /// True from Suspend until Resume; Update returns at once while it is set, so no battle
        /// frames are processed during a menu.
        /// </summary>
        private bool _isSuspended;

        public override string sceneName { get { return "SoloBattle"; } }
        public override string bgmName   { get { return bgmNone; } }

        public override DisplayType displayType { get { return DisplayType.Battle; } }

        public Scenes.ExpeditionMenu.Battle.BuffIconAsset GetBuffIconAsset() { return iconAsset; }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Re-enabling the scene resets both flags, so a new battle is polled again and may be
            // paused.
            this.inSoloBattle = true;
            this.ableToOpenSuspendMenu = true;
        }

        /// <summary>
        /// The callbacks run strictly in sequence: enter the area with the party, pop enemies for
        /// the area (optionally easy mode), open the battle channel, then start the solo battle
        /// with the enemy group codes that were just stored on currentBattleVO. Cached scenes are
        /// cleared before the first request.
        /// </summary>
        public static void Load(int areaCode, int[] partyIndexes, bool easyModeFlg = false, int repeatNum = 0, int currentRepeatNum = 1)
        {
            App.sceneLoader.ClearCachedScenes();

            App.proxy.areaProxy.EnterArea(areaCode, partyIndexes, () =>
            {
                // エリア情報取得完了時
                App.proxy.battleProxy.EnemyPopSolo(areaCode, easyModeFlg,
                    (mode) =>
                    {
                        App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id);
                        var enemyGroupCodes = App.core.currentBattleVO.iEnemyGroupCodes;

                        App.proxy.areaProxy.SoloBattleStart(
                            enemyGroupCodes, soloBattle => 
                            {
                                // These values are written only after SoloBattleStart answers and
                                // before the scene loads. ReturnMapScene, GetResultTitle and
                                // GetIsInstance later read area_code, and the repeat counters keep
                                // the caller's values (defaults 0 and 1).
                                App.core.currentBattleVO.area_code = areaCode;
                                App.core.currentBattleVO.repeatNum = repeatNum;
                                App.core.currentBattleVO.currntRepeatNum = currentRepeatNum;

                                //マイガーデンからの戦闘だったらTOPに戻るようにする
                                if(Scenes.Event.TanabataEventManager.isMyGarden)
                                {
                                    // Zeroing the garden area code here is the step that makes a
                                    // battle started from My Garden return to the top.
                                    GardenAreaStatus.Instance.myGardenAreaCode = 0;
                                }

                                soloBattle.LoadScene();

                                // Uses the same rule as Resume: 2 when double speed is on,
                                // otherwise 1.
                                Time.timeScale =
                                    BattleSpeed.Instance.is_speedx2 ?
                                    2f : 1f;
                            });
                    });
            });
        }

        /// <summary>
        /// Same chain as Load, but it enters through EnterSpeedRun and leaves area_code untouched.
        /// Storing speed_run_vo is what lets ReturnMapScene and GetResultTitle take their speed-run
        /// branches.
        /// </summary>
        public static void LoadAsSpeedRun(SpeedRunVO speedRunVO, int[] partyIndexes)
        {
            App.sceneLoader.ClearCachedScenes();
            
            App.proxy.battleProxy.EnterSpeedRun(speedRunVO.code, partyIndexes, (mode) =>
            {
                App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id);
                var enemyGroupCodes = App.core.currentBattleVO.iEnemyGroupCodes;

                App.proxy.areaProxy.SoloBattleStart(enemyGroupCodes, (soloBattle) =>
                {
                    App.core.currentBattleVO.speed_run_vo = speedRunVO;
                    soloBattle.LoadScene();

                    Time.timeScale = BattleSpeed.Instance.is_speedx2 ? 2f : 1f;
                });
            });
        }

        /// <summary>
        /// Hunting variant of the same chain. The stored hunting_vo selects the hunting branches of
        /// ReturnMapScene and GetResultTitle and supplies the result title's enemy name.
        /// </summary>
        public static void LoadAsHunting(HuntingVO huntingVO, int[] partyIndexes)
        {
            App.sceneLoader.ClearCachedScenes();

            App.proxy.battleProxy.Hunt(partyIndexes, huntingVO.hunting_code, (mode) =>
            {
                App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id);
                var enemyGroupCodes = App.core.currentBattleVO.iEnemyGroupCodes;
                
                App.proxy.areaProxy.SoloBattleStart(enemyGroupCodes, (soloBattle) =>
                {
                    App.core.currentBattleVO.hunting_vo = huntingVO;
                    soloBattle.LoadScene();

                    Time.timeScale = BattleSpeed.Instance.is_speedx2 ? 2f : 1f;
                });
            });
        }

        /// <summary>
        /// Wires the menu buttons. Withdraw resumes before surrendering, so the battle is unpaused,
        /// _isSuspended is cleared and time scale is nonzero when Surrender runs.
        /// </summary>
        public void Initialize()
        {
            suspendMenu.Initialize(
                onResumeButtonPressed: () => ResumeAndCloseMenu(),
                onWithdrawButtonPressed: () =>
                {
                    ResumeAndCloseMenu();
                    Surrender();
                });

            stopAutoRepeatMenu.Initialize(
                () =>
                {
                    // Confirming the stop closes the menu and resumes first, then stops the repeat
                    // on the current battle; the second callback only closes and resumes.
                    ResumeAndCloseRepreatMenu();
                    
                    var soloBattle = App.core.currentBattle;
                    soloBattle.StopRepeat();
                },
                () =>
                {
                    ResumeAndCloseRepreatMenu();
                });
        }

        protected override void Update()
        {
            if (this._isSuspended)
            {
                return;
            }

            if (App.core.currentSoloBattle != null && this.inSoloBattle)
            {
                // OnEnterFrame is called only while the battle is neither suspended nor finished.
                var status = App.core.currentSoloBattle.OnEnterFrame();

                // STAY means the battle continues normally; any other status either locks the
                // pause menu (CANNOT_PAUSE) or ends the battle.
                if (status != BaseBattle.ReturnStatus.STAY)
                {
                    if (status == BaseBattle.ReturnStatus.CANNOT_PAUSE)
                    {
                        // CANNOT_PAUSE can be returned on many frames; the flag makes this
                        // lockdown run once. It hides any open suspend menu, clears the
                        // open-screen state and restores normal speed.
                        if (ableToOpenSuspendMenu)
                        {
                            // 中断ボタンを無効にする
                            this.ableToOpenSuspendMenu = false;
                            App.core.currentBattle.SetIsOpenScreen(false);
                            suspendMenu.gameObject.SetActive(false);
                            Time.timeScale = 1.0f;
                        }
                    }

                    // Every status other than STAY and CANNOT_PAUSE is treated as the end of the
                    // battle; anything that is not WON takes the defeat path.
                    if (status != BaseBattle.ReturnStatus.CANNOT_PAUSE)
                    {
                        Time.timeScale = 1.0f;
                        // Clearing this stops Update from handling the end of the battle again on
                        // the next frame.
                        this.inSoloBattle = false;

                        // バトル終了
                        if (status == BaseBattle.ReturnStatus.WON)
                        {
                            // 戦闘に勝利した場合は、勝利確定パケットを受信後に画面表示の処理を実行する
                            OpenBattleResultWindow();
                        }
                        else
                        {
                            // 全滅した場合は、現時点の情報でレポートを表示する
                            App.core.currentSoloBattle.AbortContinue();
                            // On defeat the battle's continue is aborted and the result window
                            // opens after a one-second wait.
                            StartCoroutine(LoseOpenResultWindow());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used after surrender. Time scale is reset to 1 first because WaitForSeconds counts
        /// scaled time and would never elapse at a scale of 0.
        /// </summary>
        private IEnumerator ReturnMapSceneAfterWait()
        {
            Time.timeScale = 1.0f;
            this.inSoloBattle = false;
            yield return new WaitForSeconds(1.0f);

            // The self-unit reload is only requested; ReturnMapScene runs immediately without
            // waiting for its empty callback.
            App.proxy.unitProxy.LoadSelfUnits(() =>
            {
                // 現在は何もしない
            });
            ReturnMapScene();
        }

        private IEnumerator LoseOpenResultWindow()
        {
            // Same reset as above, so the one-second wait elapses even if a menu had set the scale
            // to 0.
            Time.timeScale = 1.0f;
            this.inSoloBattle = false;
            yield return new WaitForSeconds(1.0f);

            // Effects are cleared before the result window is shown.
            EffectManager.ClearAllEffects();
            OpenBattleResultWindow();
        }

        /// <summary>
        /// マップ復帰処理.
        /// </summary>
        private void ReturnMapScene()
        {
            // Only used by the MAIN region branch. The other paths either never read it or pass
            // null.
            AreaMasterVO newPlayerAreaMasterVO = null;
            if (PlayerCreateSceneController.IsNewPlayer == true)
            {
                PlayerCreateSceneController.IsNewPlayer = false; // フラグを戻す

                // 初期プレイヤー生成の場合、
                // assets/master/area_master.csv の、
                // game_start_area_code で入力されている数値 +
                // 1 (+1 は、チュートリアルバトル用)
                // のエリアコードのデータを
                // 復帰地点に設定する
                int newPlayerAreaCode = App.core.gameInfoVO.game_start_area_code + 1;
                newPlayerAreaMasterVO = App.core.areaMasterDic[newPlayerAreaCode];
            }

            // The garden test comes before the area_code > 0 test, so a garden area always takes
            // the garden path. The checks run in the order garden, area, speed run, hunting; if
            // none matches, nothing is loaded. Garden, speed-run and hunting returns black out,
            // while region returns black in from the map's load callback.
            if (Scenes.Event.TanabataEventManager.isGardenArea(App.core.currentBattleVO.area_code))
            {
                //マイガーデンかどうかでガーデンに戻る時の挙動が変わる
                SceneLoader.Instance.blackOutInLayer.BlackOut();
                SceneLoader.Instance.EnterOverlay(false);
                if (Scenes.Event.TanabataEventManager.isMyGarden)
                {
                    GardenSceneController.LoadMyGarden();
                }
                else
                {
                    GardenSceneController.LoadOtherGarden(GardenAreaStatus.Instance.otherGardenUserID);
                }
            }
            else if (App.core.currentBattleVO.area_code > 0)
            {
                // Both lookups throw if the area or its region code is absent from the master
                // tables.
                var areaVO = App.core.areaMasterDic[App.core.currentBattleVO.area_code];
                var regionVO = App.core.regionMasterDic[areaVO.region_code];

                var regionType = regionVO.kind;

                switch (regionType)
                {
                    case (int)RegionMasterVO.KIND.MAIN:
                        int regionCode = regionVO.code;
                        Action onWorldMapLoaded = () =>
                        {
                            SceneLoader.Instance.blackOutInLayer.BlackIn();
                            SceneLoader.Instance.EnterOverlay(false);
                        };

                        var returnTutorialMapAreaMasterVO = newPlayerAreaMasterVO;
                        WorldMapSceneController.Load(
                            regionCode,
                            onWorldMapLoaded,
                            returnTutorialMapAreaMasterVO);
                        break;
                    case (int)RegionMasterVO.KIND.CHAR:
                        CharMapSceneController.Load(
                            regionVO.required_shikihime_code,
                            () =>
                            {
                                SceneLoader.Instance.blackOutInLayer.BlackIn();
                                SceneLoader.Instance.EnterOverlay(false);
                            });
                        break;
                    case (int)RegionMasterVO.KIND.TOWER:
                        TowerMasterVO returntutorialMapTowerMasterVO = null; // 今は無い↓
                        // The tower chest comes from the battle result and is handed to the tower
                        // map.
                        TowerChestVO  chestVO               = App.core.currentBattleVO.battleResultVO.tower_chest;

                        Action onTowerMapLoaded = () =>
                        {
                            SceneLoader.Instance.blackOutInLayer.BlackIn();
                            SceneLoader.Instance.EnterOverlay(false);
                        };

                        TowerMapSceneController.Load(
                            returntutorialMapTowerMasterVO,
                            onTowerMapLoaded,
                            towerChestVO: chestVO,
                            code: regionVO.tower_code);

                        break;
                    case (int)RegionMasterVO.KIND.EVENT:
                        EventMapSceneController.Load(
                            regionVO.event_code,
                            () =>
                            {
                                SceneLoader.Instance.blackOutInLayer.BlackIn();
                                SceneLoader.Instance.EnterOverlay(false);
                            },
                            regionCode: regionVO.code,
                            openAreaPoint: null);

                        break;

                    case (int)RegionMasterVO.KIND.SUB_STORY:
                        // 今は無い↓
                        returnTutorialMapAreaMasterVO = null;

                        SubStoryMapSceneController.Load(regionVO.sub_story_code, () =>
                        {
                            SceneLoader.Instance.blackOutInLayer.BlackIn();
                            SceneLoader.Instance.EnterOverlay(false);
                        }, regionVO.code, returnTutorialMapAreaMasterVO, false);

                        break;

                    default:
                        // Any other region kind reloads the world map without a tutorial return
                        // area.
                        WorldMapSceneController.Load(
                            regionVO.code,
                            () =>
                            {
                                SceneLoader.Instance.blackOutInLayer.BlackIn();
                                SceneLoader.Instance.EnterOverlay(false);
                            });
                        break;
                }
            }
            else if (App.core.currentBattleVO.speed_run_vo != null)
            {
                SceneLoader.Instance.blackOutInLayer.BlackOut();
                SceneLoader.Instance.EnterOverlay(false);

                GardenSceneController.LoadMyGarden(false, true);
            }
            else if (App.core.currentBattleVO.hunting_vo != null)
            {
                SceneLoader.Instance.blackOutInLayer.BlackOut();
                SceneLoader.Instance.EnterOverlay(false);

                GardenSceneController.LoadMyGarden(false, false, true);
            }
        }

        private void OpenBattleResultWindow()
        {
            // Enemy units and hate lines are hidden and the battle is marked as showing a screen
            // before the result appears.
            unitManager.enemyUnitsGO.SetActive(false);
            unitManager.hateLineManager.gameObject.SetActive(false);
            App.core.currentBattle.SetIsOpenScreen(true);

            // 勝利の場合ボイスを再生する
            if (App.core.currentBattleVO.battleResultVO.won)
            {
                // On a win, the window is built only after the voice has loaded and started
                // playing. A loss builds it at once.
                VoiceMasterVO.LoadVoice(4, 0, 0, (voice) =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    InitResultWindow();
                });
            }
            else
            {
                InitResultWindow();
            }
        }

        private void InitResultWindow()
        {
            var battlePartyVOs = App.core.currentBattleVO.battle_partyVOs;
            var currentBattleVO = App.core.currentBattleVO;
            var resultTitle = GetResultTitle(currentBattleVO);
            var isInstance = GetIsInstance(currentBattleVO);

            // ReturnMapScene is given to the window as its callback, which is how leaving the
            // result screen reloads the map.
            resultWindow.Initialize(
                App.core.currentBattleVO,
                battlePartyVOs,
                resultTitle,
                false,
                ReturnMapScene,
                isInstance);

            resultWindow.gameObject.SetActive(true);
            resultWindow.AnimationOpen(0.15f);
        }

        /// <summary>
        /// Priority is area code, then speed run, then hunting, with an empty string otherwise. For
        /// example, region "R" and area "A" give "R A". Callers pass currentBattleVO, so reading
        /// App.core directly reads the same object.
        /// </summary>
        private string GetResultTitle(BattleVO vo)
        {
            if (vo.area_code > 0)
            {
                var areaCode = App.core.currentBattleVO.area_code;
                var areaVO = App.core.areaMasterDic[areaCode];
                var regionVO = App.core.regionMasterDic[areaVO.region_code];

                return regionVO.name + " " + areaVO.name;
            }

            else if (vo.speed_run_vo != null)
            {
                return vo.speed_run_vo.name;
            }

            else if (vo.hunting_vo != null)
            {
                return vo.hunting_vo.masterVO.enemy_unit_master.name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only area battles can be instant; speed-run and hunting battles always report false.
        /// </summary>
        private bool GetIsInstance(BattleVO vo)
        {
            if (vo.area_code > 0)
            {
                var areaCode = App.core.currentBattleVO.area_code;
                var areaVO = App.core.areaMasterDic[areaCode];

                return areaVO.isInstantBattleArea;
            }
            return false;
        }

        #region ISceneController

        /// <summary>
        /// The local enter step runs before the base enter-complete callbacks. Quit runs the base
        /// quit callbacks before the local step, which disposes the scene.
        /// </summary>
        public override void Enter()
        {
            CallOnBeforeEnter();

            OnEnterCompleteLocal();
            CallOnEnterComplete();
        }

        public override void Quit()
        {
            CallOnBeforeQuit();

            CallOnQuitComplete();
            OnQuitCompleteLocal();
        }
        #endregion

        /// <summary>
        /// When the app is sent to the background, the suspend menu opens and the battle is
        /// suspended, and the base handler is skipped. Returning to the foreground does nothing
        /// here; the menu stays open until the player resumes.
        /// </summary>
        protected override void OnApplicationPause(bool pauseStatus)
        {
            // 中断メニューを開けない場合は、そのまま処理を行う
            if (!ableToOpenSuspendMenu)
            {
                base.OnApplicationPause(pauseStatus);
                return;
            }

            if (pauseStatus)
            {
                suspendMenu.gameObject.SetActive(true);
                App.core.currentBattle.SetIsOpenScreen(true);
                Suspend();
            }
        }

        /// <summary>
        /// Opens the stop-auto-repeat menu instead of the suspend menu. Like SuspendAndOpenMenu, it
        /// does nothing once the menu is locked.
        /// </summary>
        public void SuspendAndAutoRepeatStop()
        {
            if (!ableToOpenSuspendMenu)
            {
                return;
            }
            App.core.currentBattle.SetIsOpenScreen(true);
            stopAutoRepeatMenu.gameObject.SetActive(true);
            Suspend();
        }

        public void SuspendAndOpenMenu()
        {
            if (!ableToOpenSuspendMenu)
            {
                return;
            }

            App.core.currentBattle.SetIsOpenScreen(true);
            suspendMenu.gameObject.SetActive(true);
            Suspend();
        }

        public void ResumeAndCloseMenu()
        {
            App.core.currentBattle.SetIsOpenScreen(false);
            suspendMenu.gameObject.SetActive(false);
            Resume();
        }

        public void ResumeAndCloseRepreatMenu()
        {
            App.core.currentBattle.SetIsOpenScreen(false);
            stopAutoRepeatMenu.gameObject.SetActive(false);
            Resume();
        }

        public void ForceWin()
        {
            // Time is frozen while the force-win command is sent; Update sets the scale back to 1
            // when the battle reports its end.
            Time.timeScale = 0.0f;            
            App.proxy.fayeProxy.ForceWinCmd();
        }

        // 画面中断
        public void Suspend()
        {
            // The battle pause command, tap effects, time scale, the flag and target selection are
            // all switched together; Resume reverses each of them.
            App.core.currentBattle.BattlePauseCmd(true);
            SceneLoader.Instance.DisableTapEffect();
            Time.timeScale = 0.0f;
            this._isSuspended = true;

            uiManager.targetManager.Suspend();
        }

        // 画面再開
        public void Resume()
        {
            App.core.currentBattle.BattlePauseCmd(false);
            Time.timeScale = BattleSpeed.Instance.is_speedx2 ? 2f : 1f;
            this._isSuspended = false;
            SceneLoader.Instance.EnableTapEffect();
            uiManager.targetManager.Resume();
            // Resume also hides the loading overlay and sets its alpha back to 1.
            loading.Hide();
            loading.SetAlphaColor(1);
        }

        // 戦闘棄権（フィールドから帰還）
        public void Surrender()
        {
            // The return to the map waits for this voice to load, then goes through
            // ReturnMapSceneAfterWait.
            App.core.currentSoloBattle.Surrender();
            VoiceMasterVO.LoadVoice(6, 0, 0, (voice) =>
            {
                SoundManager.Instance.PlayVoice(voice.voice_path);
                StartCoroutine(ReturnMapSceneAfterWait());
            });
        }

        // エリアからの離脱
        protected override void OnQuitCompleteLocal()
        {
            Dispose();
        }
    }
}
