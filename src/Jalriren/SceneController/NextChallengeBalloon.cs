/*
 * Shows one quest as a balloon with its title, progress, reward and either a challenge or a
 * receive button, chosen by its status. Initialize stores two callbacks and fills the balloon. The
 * challenge button closes the balloon and jumps to the scene or screen matching the quest's kind.
 * The receive button claims the quest through the quest proxy, shows the reward window and moves
 * on to the player's next challenge quest, closing when none is left. _questVO is the state every
 * handler reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Matching;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.UI;

namespace Jalriren.SceneController
{
    public class NextChallengeBalloon : MonoBehaviour
    {
        [SerializeField]
        Text _questTitleText;
        [SerializeField]
        Text _achievementLevelText;
        [SerializeField]
        Text _rewardNameText;
        [SerializeField]
        ItemIcon _rewardIcon;
        [SerializeField]
        GameObject _challengeButtonGO;
        [SerializeField]
        GameObject _receiveButtonGO;

        [SerializeField]
        GameObject _questRewardWindowPrefab;

        [SerializeField]
        CutInOut _faceSceneCutInOut;
        [SerializeField]
        RankUpEffectManager _rankUpEffectManager;

        /// <summary>
        /// Invoked for speed-run quests instead of loading a scene.
        /// </summary>
        Action _onClickHyakkiButton;
        /// <summary>
        /// Closes the balloon. It runs before every challenge jump and when no next quest is left.
        /// </summary>
        Action _closeCallback;

        QuestVO _questVO;

        public void Initialize(QuestVO questVO, Action onClickHyakkiButton, Action closeCallback)
        {
            _onClickHyakkiButton = onClickHyakkiButton;
            _closeCallback = closeCallback;
            UpdateContents(questVO);
        }

        public void UpdateContents(QuestVO questVO)
        {
            _questVO = questVO;

            _questTitleText.text = _questVO.master.name;
            // Kinds above 11 show no progress line; lower kinds show current over target, e.g.
            // 3/10.
            if (questVO.master.kind > 11)
            {
                _achievementLevelText.text = string.Empty;
            }
            else
            {
                _achievementLevelText.text = "達成度: " + _questVO.kind_amount + "/" + _questVO.master.kind_amount;
            }
            // The reward item is looked up by reward_item_code, and the line ends with × and the
            // amount, e.g. ×5.
            ItemMasterVO itemVO = App.core.itemMasters[_questVO.master.reward_item_code];
            _rewardNameText.text = "報酬: " + itemVO.name + "×" + _questVO.master.reward_item_amount;
            _rewardIcon.SetItemIcon(itemVO);

            // Status 1 shows only the challenge button, status 2 only the receive button, and any
            // other status hides both.
            if (_questVO.status == 1)
            {
                _challengeButtonGO.SetActive(true);
                _receiveButtonGO.SetActive(false);

            }
            else if (_questVO.status == 2)
            {
                _challengeButtonGO.SetActive(false);
                _receiveButtonGO.SetActive(true);
            }
            else
            {
                _challengeButtonGO.SetActive(false);
                _receiveButtonGO.SetActive(false);
            }
        }

        public void OnClickChallengeButton()
        {
            // The balloon closes before navigating. For a kind the switch does not handle, nothing
            // else happens.
            _closeCallback();
            switch ((QuestMasterVO.KIND)_questVO.master.kind)
            {
                case QuestMasterVO.KIND.POSSESSION:
                    // Possession quests with kind_code up to 3 open the gacha menu; higher codes
                    // open the world map with its last flag set.
                    if (_questVO.master.kind_code <= 3)
                        GachaMenuSceneController.Load();
                    else
                        WorldMapSceneController.Load(-1, null, null, null, false, true);
                    break;

                case QuestMasterVO.KIND.ENHANCEMENT:
                    UnitMenuSceneController.Load();
                    break;

                case QuestMasterVO.KIND.SPEED_RUN:
                    _onClickHyakkiButton();
                    break;

                case QuestMasterVO.KIND.RAID:
                    if (_questVO.master.kind_code != 0)
                    {
                        // Gets the raids for the quest's enemy group and opens the first whose
                        // beginning_at to end_at window contains App.Now, inclusive at both ends.
                        List<RaidMasterVO> raidMasterList = RaidMasterVO.GetMasterFromEnemyGroupCode(_questVO.master.kind_code);

                        bool isActive = false;
                        foreach (RaidMasterVO vo in raidMasterList)
                        {
                            if (vo.beginning_at <= App.Now && App.Now <= vo.end_at)
                            {
                                // The difficulty is the key whose enemy group code equals
                                // kind_code. With no match, FirstOrDefault gives a default pair,
                                // so the default Difficulty value is used.
                                RaidMasterVO.Difficulty difficulty = vo.enemyGroupCodeDic.Where(a => a.Value == _questVO.master.kind_code).FirstOrDefault().Key;

                                SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen((RaidMenuScreen.Menu)vo.kind, vo.code, difficulty);
                                isActive = true;
                                break;
                            }
                            else
                            {
                                isActive = false;
                            }
                            
                        }

                        // When no raid is within its window, a confirm dialog is shown instead.
                        if (isActive == false)
                        {
                            WindowManager.OpenWithModal(ConfirmWindow.Build("確認", "本日は協力戦に出現していません", null, "閉じる"));
                        }

                    }
                    else
                    {
                        // 今日のボス一覧に飛ぶ
                        SceneLoader.Instance.mainOverlay.OpenRaidMenuScreen(RaidMenuScreen.Menu.TODAY_BOSS_LIST, 0, RaidMasterVO.Difficulty.EASY);
                    }
                    break;

                case QuestMasterVO.KIND.AREA:
                    // Area quests resolve the area's region: main regions open the world map,
                    // tower regions the tower map, and other region kinds do nothing.
                    AreaMasterVO areaMasterVO = App.core.areaMasterDic[_questVO.master.kind_code];
                    RegionMasterVO regionVO = App.core.regionMasterDic[areaMasterVO.region_code];
                    // 通常マップ
                    if (regionVO.kind == (int)RegionMasterVO.KIND.MAIN)
                    {
                        WorldMapSceneController.Load();
                    }
                    // 塔マップ
                    else if (regionVO.kind == (int)RegionMasterVO.KIND.TOWER)
                    {
                        TowerMapSceneController.Load();
                    }
                    break;

                case QuestMasterVO.KIND.MAIN_AREA:
                    WorldMapSceneController.Load();
                    break;

                case QuestMasterVO.KIND.SHIKIHIME_AREA:
                    WorldMapSceneController.Load(-1, null, null, null, false, true);
                    break;

                case QuestMasterVO.KIND.KEYRING:
                    ProduceMenuSceneController.Load();
                    break;
                case QuestMasterVO.KIND.GACHA:
                    GachaMenuSceneController.Load();
                    break;
            }
        }

        public void OnClickReceiveButton()
        {
            // Kept in a local because SetNextQuest swaps _questVO before the reward window is
            // built.
            var claimedQuestVO = _questVO;
            App.proxy.questProxy.Complete(_questVO, (isRankUped) =>
            {
                VoiceMasterVO.LoadVoice(13, 0, 2, (voice) =>
                {
                    SoundManager.Instance.PlayVoice(voice.voice_path);
                    // The balloon moves on to the next quest; the reward window shows the claimed one.
                    SetNextQuest();

                    ItemMasterVO itemVO = App.core.itemMasters.First(item => item.Value.code == claimedQuestVO.master.reward_item_code).Value;

                    RewardWindow rewardWindow = Instantiate(_questRewardWindowPrefab).GetComponent<RewardWindow>();
                    rewardWindow.Initialize(claimedQuestVO.master, () =>
                    {
                        if (isRankUped)
                        {
                            // The balloon holds no NPC object, so the rank-up effect gets null for
                            // it.
                            _rankUpEffectManager.RankUp(_faceSceneCutInOut, null);
                        }
                    });
                    WindowManager.OpenWithModal(rewardWindow);
                });
            });
        }

        void SetNextQuest()
        {
            // Reads the player's next challenge quest when the voice callback runs. Null closes
            // the balloon; otherwise the same balloon is refilled.
            QuestVO newQuest = App.core.playerVO.next_challenge_quest;
            if (newQuest == null)
            {
                _closeCallback();
            }
            else
            {
                UpdateContents(newQuest);
            }
        }

        public void Dispose()
        {
            // Destroys the balloon's GameObject.
            Destroy(gameObject);
        }
    }
}
