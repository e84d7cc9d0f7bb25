/*
 * Runs a raid battle scene by polling the current raid battle's status every frame while
 * inRaidBattle is set. On a win it hides the enemy units and opens the result window. On a loss it
 * exits the battle, waits one second and then opens the same window. When the battle first reports
 * it cannot pause, the retire menu is closed and locked. The retire button is usable only by the
 * battle's owner, and leaving from the menu surrenders, plays a voice and returns to the garden
 * after a second. On resume from an application pause, the server's raid mode decides whether to
 * load results or go back to the garden.
 */
using System.Collections;
using System.Collections.Generic;
using Scenes.ExpeditionMenu.Battle;
using Scenes.ExpeditionMenu.Result;
using UniLinq;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Battle;
using Jalriren.Battle.Unit;
using Jalriren.Battle.UI;
using Jalriren.Core;
using Jalriren.Effect;
using Jalriren.Util;
using Jalriren.VO;

namespace Jalriren.SceneController
{
    /// <summary>
    /// バトルシーンのコントローラ
    /// BaseBattleからバトル進行状況を確認
    /// UIの表示などを行う
    /// </summary>
    public class RaidBattleSceneController : SceneControllerBase
    {
        /// バフ用アイコンデータのアセット
        [SerializeField]
        private BuffIconAsset iconAsset;

        /// <summary>
        /// Used only when the result window opens, to hide the enemy units and the hate lines
        /// behind it.
        /// </summary>
        [SerializeField]
        private BattleUnitManager unitManager;

        [SerializeField]
        private BattleUIManager uiManager;

        /// <summary>
        /// The same window is opened for both wins and losses; OpenBattleResultWindow picks the
        /// voice behaviour.
        /// </summary>
        [SerializeField]
        private BattleResultWindow _resultWindow;

        /// バトルが途中終了した時に表示するウインドウ
        [SerializeField]
        private RaidRetireMenu _raidRetireMenu;
        /// バトル途中終了ボタン
        [SerializeField]
        private Button _raidRetireButton;

        /// レイド戦かのフラグ
        private bool inRaidBattle;

        /// <summary>
        /// バフ用アイコンデータのアセットを取得
        /// </summary>
        /// <returns></returns>
        public BuffIconAsset GetBuffIconAsset()
        {
            return this.iconAsset;
        }
        public override string sceneName
        {
            get
            {
                return "RaidBattle";
            }
        }

        public override DisplayType displayType
        {
            get
            {
                return DisplayType.Battle;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            inRaidBattle = true;

            // The button is interactable only when the current player's id equals the battle's
            // owner_id, so other participants cannot open the retire menu.
            _raidRetireButton.interactable = App.core.currentBattleVO.owner_id == App.core.playerVO.id;
            
            // The first callback closes the menu and the second also surrenders. Both reset the
            // open-screen flag, because OnClickRaidRetireMenu set it to true when the menu was
            // shown.
            _raidRetireMenu.Initialize(() =>
            {
                // 閉じる
                App.core.currentBattle.SetIsOpenScreen(false);
                _raidRetireMenu.gameObject.SetActive(false);
            }, () =>
            {
                // オーナーから退場
                App.core.currentBattle.SetIsOpenScreen(false);
                _raidRetireMenu.gameObject.SetActive(false);
                this.Surrender();
            });
        }

        /// <summary>
        /// Starts true; after the first CANNOT_PAUSE status it becomes false and
        /// OnClickRaidRetireMenu refuses to open the menu, and nothing in this class sets it back
        /// to true.
        /// </summary>
        bool ableToOpenRetireMenu = true;
        protected override void Update()
        {
            // Once an ending has been handled, inRaidBattle is false, so the WON and LOSE branches
            // each fire at most once per enable.
            if (App.core.currentRaidBattle == null || inRaidBattle == false)
            {
                return;
            }

            switch (App.core.currentRaidBattle.OnEnterFrame())
            {
                case BaseBattle.ReturnStatus.STAY:
                    break;
                case BaseBattle.ReturnStatus.CANNOT_PAUSE:
                    // The guard makes the forced close happen on the first CANNOT_PAUSE frame
                    // only, instead of on every following frame.
                    if (ableToOpenRetireMenu == true)
                    {
                        ableToOpenRetireMenu = false;
                        App.core.currentBattle.SetIsOpenScreen(false);
                        _raidRetireMenu.gameObject.SetActive(false);
                    }
                    break;
                case BaseBattle.ReturnStatus.WON:
                    // The flag is cleared before opening the window so the next frame does not
                    // open it again.
                    inRaidBattle = false;
                    this.OpenBattleResultWindow();
                    break;
                case BaseBattle.ReturnStatus.LOSE:
                    inRaidBattle = false;
                    // The loss is reported immediately, while the result window waits one second
                    // inside LoseOpenResultWindow.
                    App.core.currentRaidBattle.ExitWithLost();
                    StartCoroutine(this.LoseOpenResultWindow());
                    break;
                default:
                    break;
            }
        }

        protected override void OnApplicationPause(bool pauseStatus)
        {
            /// <summary>
            /// ポーズに入った時の処理
            /// </summary>
            base.OnApplicationPause(pauseStatus, () =>
            {
                // With no battle data there is nothing to resynchronise, so the scene falls back
                // to the player's garden.
                if (App.core.currentBattleVO == null)
                {
                    GardenSceneController.LoadMyGarden();
                    return;
                }

                // The channels are chained: the battle channel opens only after the player channel
                // is done, and the full sync command is sent only once the battle channel is open.
                App.proxy.fayeProxy.OpenPlayerBattleCh()
                .Done(i =>
                {
                    App.proxy.fayeProxy.OpenBattleCh(App.core.currentBattleVO.id, () =>
                    {
                        App.proxy.fayeProxy.BattleSyncAllCmd();
                    });
                });
            });
            /// <summary>
            /// ポーズから戻った時の処理
            /// </summary>
            if (pauseStatus == false)
            {
                // Runs only when the application returns from pause; the mode the server reports
                // decides what to do.
                App.proxy.battleProxy.BattleMode((int mode_num) =>
                {
                    // raid_mode参照
                    switch (mode_num)
                    {
                        case (int)RAID_MODE.STARTED:
                        case (int)RAID_MODE.ENTERED:
                            Utils.Log("ResumeRaidBattle: Started", Utils.LogLevel.INFO, false);
                            break;
                        case (int)RAID_MODE.COMPLETED:
                        case (int)RAID_MODE.RETRY:
                            Utils.Log("ResumeRaidBattle: Finish", Utils.LogLevel.INFO, false);
                            // COMPLETED or RETRY means the raid ended while the app was paused;
                            // results are loaded if a raid battle object still exists, otherwise
                            // the player goes to the garden.
                            if (App.core.currentRaidBattle == null)
                                GardenSceneController.LoadMyGarden();
                            else
                                App.core.currentRaidBattle.StartLoadResult();
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// On a won result, the window is built only after the check-result voice has loaded and
        /// started playing. On any other result it is built at once.
        /// </summary>
        private void OpenBattleResultWindow()
        {
            unitManager.enemyUnitsGO.SetActive(false);
            unitManager.hateLineManager.gameObject.SetActive(false);

            App.core.currentBattle.SetIsOpenScreen(true);

            if (App.core.currentBattleVO.battleResultVO.won == true)
            {
                VoiceMasterVO.LoadVoice((int)BattleSceneController.BATTLE_VOICE_TYPE.CheckResult, (int)VoiceMasterVO.CategoryType.BATTLE, 0, (VoiceMasterVO voice) =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    this.InitResultWindow();
                });
            }
            else
            {
                this.InitResultWindow();
            }
        }

        private void InitResultWindow()
        {
            BattleVO battleVO = App.core.currentBattleVO;
            List<BattlePartyVO> battlePartyVOs = App.core.currentBattleVO.battle_partyVOs;

            // The last enemy unit's master name is passed as the name shown in the window, and
            // ReturnGardenScene runs when the window is closed.
            this._resultWindow.Initialize(battleVO, battlePartyVOs, battleVO.enemy_unitVOs.Last().master.name, true, this.ReturnGardenScene);
            this._resultWindow.gameObject.SetActive(true);
            this._resultWindow.AnimationOpen(0.15f);
        }

        /// <summary>
        /// レイド戦シーンからガーデンに戻る際の処理
        /// </summary>
        private void ReturnGardenScene()
        {
            // Clearing currentRaidBattle makes Update return early from now on.
            Debug.Log("ReturnGarden");
            SceneLoader.Instance.blackOutInLayer.BlackOut();
            SceneLoader.Instance.EnterOverlay(false);
            App.core.currentRaidBattle = null;
            // ガーデンに戻る
            App.proxy.unitProxy.LoadSelfUnits(() =>
            {
            }, null);
            // The garden load is started right away and does not wait for the self-units reload
            // above, whose completion callback is empty.
            GardenSceneController.LoadMyGarden();
        }

        public void OnClickRaidRetireMenu()
        {
            // Once the battle has reported CANNOT_PAUSE, clicks on the retire button are ignored.
            if (ableToOpenRetireMenu == false)
            {
                return;
            }

            App.core.currentBattle.SetIsOpenScreen(true);
            _raidRetireMenu.gameObject.SetActive(true);
        }

        public void Surrender()
        {
            // The surrender is sent first; the return to the garden waits for the end voice to
            // load and then one more second.
            App.core.currentRaidBattle.Surrender();
            VoiceMasterVO.LoadVoice(
                (int)BattleSceneController.BATTLE_VOICE_TYPE.END_PERPETUATE,
                (int)VoiceMasterVO.CategoryType.BATTLE,
                0,
                (VoiceMasterVO voice) =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    StartCoroutine(this.ReturnGardenSceneAfterWait());
                }
            );
        }

        public void ForceWin()
        {
            // Game time is frozen until one of the coroutines below restores the time scale.
            Time.timeScale = 0;
            App.proxy.fayeProxy.ForceWinCmd();
        }

        private IEnumerator ReturnGardenSceneAfterWait()
        {
            // WaitForSeconds counts scaled time, so the scale is reset to 1 first; at 0 the wait
            // would never finish.
            Time.timeScale = 1;
            this.inRaidBattle = false;
            yield return new WaitForSeconds(1f);
            this.ReturnGardenScene();
        }

        private IEnumerator LoseOpenResultWindow()
        {
            Time.timeScale = 1;
            this.inRaidBattle = false;
            yield return new WaitForSeconds(1f);
            // Active effects are cleared so they do not show over the result window.
            EffectManager.ClearAllEffects();
            this.OpenBattleResultWindow();
        }

        protected override void OnQuitCompleteLocal()
        {
            Dispose();
        }

        /// <summary>
        /// Before-enter hooks run first, then local setup, and the enter-complete hooks run last.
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
            // Disposal comes after the quit-complete hooks so they still run against an intact
            // controller.
            OnQuitCompleteLocal();
        }
    }
}
