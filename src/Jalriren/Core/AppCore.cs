/*
 * Central in-memory state for the client. Read-only accessors forward to the tables of the global
 * MasterVO instance, while public fields hold session data such as the player, units, parties,
 * items, messages and the current matching and battle. The master accessors read MasterVO.Instance
 * on every call, so they only work after master data has been installed during startup. The one
 * method recomputes a reactive flag that tells whether any open matching passes the saved filters
 * and the player's block list.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using Scenes.Guild;
using Jalriren.Battle;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Jalriren.Core {
	/// <summary>
	/// Built by App's constructor and reached through App.core; its fields are public and mutable,
	/// so any scene can change this shared state directly.
	/// </summary>
	public class AppCore {

		/// <summary>
		/// Most master tables are keyed by int; stampMasters below is the exception, keyed by
		/// string.
		/// </summary>
		public Dictionary<int, ShikihimeMasterVO> shikihimeMasters {
			get { return MasterVO.Instance.ShikihimeMasterDic; }
		}
		public Dictionary<int, int> jobExpGroupMasters {
			get { return MasterVO.Instance.JobExpGroupMasterDic; }
		}
		/// <summary>
		/// Nested table: an outer int key maps to an inner dictionary of int to int.
		/// </summary>
		public Dictionary<int, Dictionary<int, int>> nextJobExpMasters {
			get { return MasterVO.Instance.NextJobExpMasterDic; }
		}
		/// <summary>
		/// Also nested: an outer int key maps to inner int-keyed JobAttributeMasterVO entries.
		/// </summary>
		public Dictionary<int, Dictionary<int, JobAttributeMasterVO>> jobAttributeMasters {
			get { return MasterVO.Instance.JobAttributeMasterDic; }
		}
		public Dictionary<int, ItemMasterVO> itemMasters {
			get { return MasterVO.Instance.ItemMasterDic; }
		}
        public Dictionary<int, EnhancementMasterVO> enhancementMasterDic {
            get { return MasterVO.Instance.EnhancementMasterDic; }
        }
        public Dictionary<int, KeyRingMasterVO> keyRingMasterDic {
            get { return MasterVO.Instance.KeyRingMasterDic; }
        }
        public Dictionary<int, RegionMasterVO> regionMasterDic {
			get { return MasterVO.Instance.RegionMasterDic; }
		}
		public Dictionary<int, AreaMasterVO> areaMasterDic {
			get { return MasterVO.Instance.AreaMasterDic; }
		}
        public Dictionary<int, VoiceMasterVO> voiceMasterDic {
            get { return MasterVO.Instance.VoiceMasterDic; }
        }
		public Dictionary<int, NpcMasterVO> npcMasterDic {
			get { return MasterVO.Instance.NpcMasterDic; }
		}
        public Dictionary<int, MissionMasterVO> missionMasters {
            get { return MasterVO.Instance.MissionMasterDic; }
        }
        public Dictionary<int, QuestMasterVO> questMasters {
            get { return MasterVO.Instance.QuestMasterDic; }
        }
		public Dictionary<int, EnemyGroupMasterVO> enemyGroupMasterVOs {
			get { return MasterVO.Instance.EnemyGroupMasterDic; }
		}
        public Dictionary<int, EnemyUnitMasterVO> enemyUnitMasterDic {
            get { return MasterVO.Instance.EnemyUnitMasterDic; }
        }
        public Dictionary<int, GachaMasterVO> gachaMasterDic {
            get { return MasterVO.Instance.GachaMasterDic; }
        }
        public Dictionary<int, ShopMasterVO> shopMasterDic {
            get { return MasterVO.Instance.ShopMasterDic; }
        }
        public Dictionary<int, ShopHelpMasterVO> shopHelpMasterDic {
            get { return MasterVO.Instance.ShopHelpMasterDic; }
        }
		public Dictionary<int, ActiveAbilityMasterVO> activeAbilityMasterDic {
			get { return MasterVO.Instance.ActiveAbilityMasterDic; }
		}
		public Dictionary<int, PassiveAbilityMasterVO> passiveAbilityMasterDic {
			get { return MasterVO.Instance.PassiveAbilityMasterDic; }
		}
        public Dictionary<int, EnhancementGradeMasterVO> enhancemetnGradeMasterDic {
            get { return MasterVO.Instance.EnhancementGradeMasterDic; }
        }
		public Dictionary<int, EventMasterVO> eventMasterDic {
			get { return MasterVO.Instance.EventMasterDic; }
		}
        public Dictionary<int, HomeBannerMasterVO> homeBannerMasterDic {
            get { return MasterVO.Instance.HomeBannerMasterDic; }
        }
        public Dictionary<int, JobMasterVO> jobMasters {
            get { return MasterVO.Instance.JobMasterDic; }
        }
        public Dictionary<string, StampMasterVO> stampMasters {
            get { return MasterVO.Instance.StampMasterDic; }
        }
        public Dictionary<int, DropBonusLevelMasterVO> dropBonusLevelMasters {
            get { return MasterVO.Instance.DropBonusLevelMasterDic; }
        }
        public Dictionary<int, LoginBonusMasterVO> loginBonusMasters {
            get { return MasterVO.Instance.LoginBonusMasterDic; }
        }
        public Dictionary<int, RaidMasterVO> raidMasters {
            get { return MasterVO.Instance.RaidMasterDic; }
        }
        /// <summary>
        /// Unlike the dictionaries around it, campaigns are exposed as a plain list, so lookups
        /// need a scan.
        /// </summary>
        public List<PaymentCampaignVO> PaymentCampaignVOList {
            get { return MasterVO.Instance.PaymentCampaignVOs; }
        }
        public GameInfoVO gameInfoVO
		{
			get { return MasterVO.Instance.GameInfoVO; }
		}

		/// <summary>
		/// Field initializers give every collection below an empty starting value, except
		/// loginBonusVOs, which stays null until something assigns it.
		/// </summary>
		public List<StoryVO> functionStoryVOs = new List<StoryVO>();

        public PlayerVO playerVO = new PlayerVO();
        public List<UnitVO> unitVOs = new List<UnitVO>();
        public List<PartyVO> partyVOs = new List<PartyVO>();
        public List<ItemVO> items = new List<ItemVO>();
		public List<PartyVO> selectedPartyVOs = new List<PartyVO>();
        public ConfigVO configVO = new ConfigVO();
        public StoryVO gameStartStoryVO;
		public int selectedPartyKind;
        public Tips tips = new Tips();
        /// <summary>
        /// Nothing here subscribes to changes of this collection; isExistenceMatchingList only
        /// changes when UpdateExistenceMatchingList runs.
        /// </summary>
        public ReactiveCollection<MatchingVO> currentMatchingList = new ReactiveCollection<MatchingVO>();
        public int battle_message_id;
        public List<MessageVO> messageVOList = new List<MessageVO>();
        public List<MessageVO> questionMessageVOList = new List<MessageVO>();
        public List<MessageVO> guildMessageVOList = new List<MessageVO>();
        public List<MessageVO> personalMessageVOList = new List<MessageVO>();
        public List<GardenObjectVO> gardenObjectVOs = new List<GardenObjectVO>();
        public MatchingVO currentMatchingVO;
        public BattleVO currentBattleVO;
        public RaidBattle currentRaidBattle;
        public SoloBattle currentSoloBattle;
        public List<GroupChatVO> currentGroupChatVOs = new List<GroupChatVO>();
        /// <summary>
        /// Null when no battle is set; otherwise returns the battle party found by the player's id.
        /// </summary>
        public BattlePartyVO playerBattlePartyVO {
            get {
                return currentBattleVO == null ? null : currentBattleVO.GetBattlePartyVO(playerVO.id);
            }
        }
		public BadgeVO badgeVO;
        public List<LoginBonusVO> loginBonusVOs;
        public List<PresentVO> presentVOs = new List<PresentVO>();
        public ReactiveProperty<bool> isExistenceMatchingList = new ReactiveProperty<bool>(false);
		/// <summary>
		/// Picks by battle type: RAID returns currentRaidBattle and any other type returns
		/// currentSoloBattle. currentBattleVO must be set before this is read.
		/// </summary>
		public BaseBattle currentBattle {
            get {
                if (currentBattleVO.battleType == BattleVO.BattleType.RAID)  return currentRaidBattle;
                return currentSoloBattle;
            }
        }
		public bool isCancelLoadAssetBundle;
		public GuildHuntScreen currentGuildHuntScreen;
        public int huntingStatus = 0;
        public int lastBattledHuntingGroupCode = 0;
		public int currentSubStoryCode;
        public RaidMasterVO currentRaidMasterVO;
        public int currentDifficulty;
        public string currentSecretKey;

        /// <summary>
        /// Sets the flag true when any matching passes. With no battle filter, no difficulty filter
        /// and no blocked players, every matching passes, so any non-empty list gives true.
        /// Otherwise a matching fails if its owner is blocked, its raid_code is in battleFilter or
        /// its difficulty is in difficultFilter. For example, battleFilter {3} with matchings of
        /// raid_code 3 and 5 gives true through the second; an empty list always gives false.
        /// </summary>
        public void UpdateExistenceMatchingList() {
            isExistenceMatchingList.Value = App.core.currentMatchingList.Any(vo =>
            {
                if (SavableSingleton<FilterStatus>.Instance.battleFilter.Count == 0 &&
                    SavableSingleton<FilterStatus>.Instance.difficultFilter.Count == 0 &&
                    playerVO.blocked_players.Count == 0
                ) {
                    return true;
                }

                if (playerVO.blocked_players.Select(a=>a.sender_id).Contains(vo.owner_id))   return false;

                return  !(SavableSingleton<FilterStatus>.Instance.battleFilter.Contains(vo.raid_code) ||
                    SavableSingleton<FilterStatus>.Instance.difficultFilter.Contains(vo.difficulty));
            });
        }
	}
}
