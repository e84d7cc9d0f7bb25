/*
 * Holds the game's master data tables as one ScriptableObject asset, stored under the paths built
 * from the constants below and reached through the static Instance property. The serialized lists
 * hold the raw rows. After they are filled, Initialize must be called to build the lookup
 * dictionaries, which stay null until then. Most tables are keyed by code, a few by level, rank or
 * name, and three are grouped into nested structures by the private Build methods. Calling
 * Initialize again rebuilds every dictionary it assigns from the current lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO
{
	[Serializable]
	public class MasterVO : ScriptableObject
	{
		/// <summary>
		/// Static readonly fields are initialized in textual order, so ASSET_NAME and
		/// MASTER_ASSET_DIR must stay above the two derived strings. If they were moved below, they
		/// would still be null when concatenated, and those parts would silently drop out of the
		/// paths.
		/// </summary>
		public static readonly string ASSET_NAME = "masters";
		public static readonly string MASTER_ASSET_DIR = "masters/";
		/// <summary>
		/// Resolves to "Assets/BundleAssets/masters/masters.asset", while ASSET_BUNDLE_NAME
		/// resolves to "masters/masters".
		/// </summary>
		public static readonly string MASTER_ASSET_PATH = "Assets/BundleAssets/" + MASTER_ASSET_DIR + ASSET_NAME + ".asset";
		public static readonly string ASSET_BUNDLE_NAME = MASTER_ASSET_DIR + ASSET_NAME;

		/// <summary>
		/// A single cached instance shared by every caller, filled either by the Instance setter or
		/// lazily by the getter.
		/// </summary>
		private static MasterVO _instace;
		public static MasterVO Instance 
		{
			get
			{
				// When nothing has been assigned, or null was assigned, a new empty asset is
				// created and cached, so the getter never returns null. That empty asset holds
				// none of the loaded rows until a real asset is assigned through the setter.
				MasterVO instance = _instace ?? ScriptableObject.CreateInstance<MasterVO>();
				_instace = instance;

				return instance;
			}
			set 
			{
				// Replaces the cached instance for all later readers. Initialize is not run here,
				// so the assigned instance's dictionaries are only as built as the caller left
				// them.
				_instace = value;
			}
		}

		/// <summary>
		/// Raw rows kept by Unity's serializer. Most lists feed a dictionary in Initialize, but
		/// TipsVOs, PaymentCampaignVOs, KeyRingLevelMasterVOs and SubStoryMasterVOs get no
		/// dictionary here.
		/// </summary>
		public List<ShikihimeMasterVO> ShikihimeMasterVOs;
		public List<JobMasterVO> JobMasterVOs;
		public List<JobAttributeMasterVO> JobAttributeMasterVOs;
		public List<JobLevelMasterVO> JobLevelMasterVOs;
		public List<ItemMasterVO> ItemMasterVOs;
		public List<EnhancementMasterVO> EnhancementMasterVOs;
		public List<KeyRingMasterVO> KeyRingMasterVOs;
		public List<RegionMasterVO> RegionMasterVOs;
		public List<AreaMasterVO> AreaMasterVOs;
		public List<VoiceMasterVO> VoiceMasterVOs;
		public List<NpcMasterVO> NpcMasterVOs;
		public List<MissionMasterVO> MissionMasterVOs;
		public List<QuestMasterVO> QuestMasterVOs;
		public List<EnemyGroupMasterVO> EnemyGroupMasterVOs;
		public List<EnemyUnitMasterVO> EnemyUnitMasterVOs;
		public List<StampMasterVO> StampMasterVOs;
		public List<GachaMasterVO> GachaMasterVOs;
		public List<PaymentCampaignVO> PaymentCampaignVOs;
		public List<TipsVO> TipsVOs;
		public List<ShopMasterVO> ShopMasterVOs;
		public List<ActiveAbilityMasterVO> ActiveAbilityMasterVOs;
		public List<PassiveAbilityMasterVO> PassiveAbilityMasterVOs;
		public List<KeyRingComposingMasterVO> KeyRingComposingMasterVOs;
		public List<EnhancementGradeMasterVO> EnhancementGradeMasterVOs;
		public List<EventMasterVO> EventMasterVOs;
		public List<HomeBannerMasterVO> HomeBannerMasterVOs;
		public List<ShopHelpMasterVO> ShopHelpMasterVOs;
		public List<AvatarMasterVO> AvatarMasterVOs;
		public List<KeyRingLevelMasterVO> KeyRingLevelMasterVOs;
		public List<DropBonusLevelMasterVO> DropBonusLevelMasterVOs;
		public List<LoginBonusMasterVO> LoginBonusMasterVOs;
		public List<RaidMasterVO> RaidMasterVOs;
		public List<RankingCategoryMasterVO> RankingCategoryMasterVOs;
		public List<BingoMasterVO> BingoMasterVOs;
		public List<HuntingMasterVO> HuntingMasterVOs;
		public List<EnemyGroupPickMasterVO> EnemyGroupPickMasterVOs;
		public List<SubStoryMasterVO> SubStoryMasterVOs;
		public List<TitleMasterVO> TitleMasterVOs;
		public List<EmblemMasterVO> EmblemMasterVOs;
		public List<EmblemRankMasterVO> EmblemRankMasterVOs;
		public List<EmblemProductMasterVO> EmblemProductMasterVOs;
		public GameInfoVO GameInfoVO;
		public DateTime ChangeBackGroundTime;
		/// <summary>
		/// Unity's serializer does not store Dictionary fields, so these lookups exist only after
		/// Initialize runs on the loaded instance.
		/// </summary>
		public Dictionary<int, ShikihimeMasterVO> ShikihimeMasterDic;
		/// <summary>
		/// Maps a job code to its exp_group, which is the outer key of NextJobExpMasterDic.
		/// </summary>
		public Dictionary<int, int> JobExpGroupMasterDic;
		/// <summary>
		/// Outer key is exp_group, inner key is level, and the value is next_exp. For example, a
		/// job in group 2 at level 5 reads its required experience from NextJobExpMasterDic[2][5].
		/// </summary>
		public Dictionary<int, Dictionary<int, int>> NextJobExpMasterDic;
		/// <summary>
		/// Outer key is the value JobAttributeMasterVO.GetBaseCode returns for a row's code; the
		/// inner key is the row's level.
		/// </summary>
		public Dictionary<int, Dictionary<int, JobAttributeMasterVO>> JobAttributeMasterDic;
		public Dictionary<int, ItemMasterVO> ItemMasterDic;
		public Dictionary<int, EnhancementMasterVO> EnhancementMasterDic;
		public Dictionary<int, KeyRingMasterVO> KeyRingMasterDic;
		public Dictionary<int, RegionMasterVO> RegionMasterDic;
		public Dictionary<int, AreaMasterVO> AreaMasterDic;
		public Dictionary<int, VoiceMasterVO> VoiceMasterDic;
		public Dictionary<int, NpcMasterVO> NpcMasterDic;
		public Dictionary<int, MissionMasterVO> MissionMasterDic;
		public Dictionary<int, QuestMasterVO> QuestMasterDic;
		public Dictionary<int, EnemyGroupMasterVO> EnemyGroupMasterDic;
		public Dictionary<int, EnemyUnitMasterVO> EnemyUnitMasterDic;
		/// <summary>
		/// Keyed by name rather than code, unlike the other single-row tables.
		/// </summary>
		public Dictionary<string, StampMasterVO> StampMasterDic;
		public Dictionary<int, ActiveAbilityMasterVO> ActiveAbilityMasterDic;
		public Dictionary<int, PassiveAbilityMasterVO> PassiveAbilityMasterDic;
		public Dictionary<int, GachaMasterVO> GachaMasterDic;
		public Dictionary<int, ShopMasterVO> ShopMasterDic;
		/// <summary>
		/// Holds every composing row for one key_ring_code, in list order.
		/// </summary>
		public Dictionary<int, List<KeyRingComposingMasterVO>> KeyRingComposingMasterDic;
		public Dictionary<int, EnhancementGradeMasterVO> EnhancementGradeMasterDic;
		public Dictionary<int, JobMasterVO> JobMasterDic;
		public Dictionary<int, EventMasterVO> EventMasterDic;
		public Dictionary<int, HomeBannerMasterVO> HomeBannerMasterDic;
		public Dictionary<int, ShopHelpMasterVO> ShopHelpMasterDic;
		public Dictionary<int, AvatarMasterVO> AvatarMasterDic;
		public Dictionary<int, DropBonusLevelMasterVO> DropBonusLevelMasterDic;
		public Dictionary<int, RaidMasterVO> RaidMasterDic;
		public Dictionary<int, LoginBonusMasterVO> LoginBonusMasterDic;
		public Dictionary<int, RankingCategoryMasterVO> RankingCategoryMasterDic;
		public Dictionary<int, BingoMasterVO> BingoMasterDic;
		public Dictionary<int, HuntingMasterVO> HuntingMasterDic;
		public Dictionary<int, EnemyGroupPickMasterVO> EnemyGroupPickMasterDic;
		public Dictionary<int, TitleMasterVO> TitleMasterDic;
		public Dictionary<int, EmblemMasterVO> EmblemMasterDic;
		public Dictionary<int, EmblemProductMasterVO> EmblemProductMasterDic;
		public Dictionary<int, EmblemRankMasterVO> EmblemRankMasterDic;

		//データの初期化
		public void Initialize()
		{
			// ToDictionary throws on a null list and on a repeated key. One duplicate code in any
			// table therefore stops Initialize, and every dictionary after that point keeps its
			// previous value, which is null on the first run.
			ShikihimeMasterDic = ShikihimeMasterVOs.ToDictionary(vo => vo.code);
			ItemMasterDic = ItemMasterVOs.ToDictionary(vo => vo.code);
			EnhancementMasterDic = EnhancementMasterVOs.ToDictionary(vo => vo.code);
			KeyRingMasterDic = KeyRingMasterVOs.ToDictionary(vo => vo.code);
			RegionMasterDic = RegionMasterVOs.ToDictionary(vo => vo.code);
			AreaMasterDic = AreaMasterVOs.ToDictionary(vo => vo.code);
			VoiceMasterDic = VoiceMasterVOs.ToDictionary(vo => vo.code);
			NpcMasterDic = NpcMasterVOs.ToDictionary(vo => vo.code);
			MissionMasterDic = MissionMasterVOs.ToDictionary(vo => vo.code);
			QuestMasterDic = QuestMasterVOs.ToDictionary(vo => vo.code);
			EnemyGroupMasterDic = EnemyGroupMasterVOs.ToDictionary(vo => vo.code);
			EnemyUnitMasterDic = EnemyUnitMasterVOs.ToDictionary(vo => vo.code);
			GachaMasterDic = GachaMasterVOs.ToDictionary(vo => vo.code);
			// Built from the same JobMasterVOs as JobMasterDic further down, so a duplicate job
			// code fails here first.
			JobExpGroupMasterDic = JobMasterVOs.ToDictionary(vo => vo.code, vo => vo.exp_group);
			StampMasterDic = StampMasterVOs.ToDictionary(vo => vo.name);
			ShopMasterDic = ShopMasterVOs.ToDictionary(vo => vo.code);
			ActiveAbilityMasterDic =  ActiveAbilityMasterVOs.ToDictionary(vo => vo.code);
			PassiveAbilityMasterDic = PassiveAbilityMasterVOs.ToDictionary(vo => vo.code);
			KeyRingComposingMasterDic = BuildKeyRingComposingMasterDic(KeyRingComposingMasterVOs);
			// Keyed by level rather than code. DropBonusLevelMasterDic and EmblemRankMasterDic
			// likewise use level and rank.
			EnhancementGradeMasterDic = EnhancementGradeMasterVOs.ToDictionary(vo => vo.level);
			// Unlike the ToDictionary calls, this builder overwrites a repeated group and level
			// pair instead of throwing.
			NextJobExpMasterDic = BuildNextJobExpMasterDic(JobLevelMasterVOs);
			JobAttributeMasterDic = BuildJobAttributeMasterDic(JobAttributeMasterVOs);
			JobMasterDic = JobMasterVOs.ToDictionary(vo => vo.code);
			EventMasterDic = EventMasterVOs.ToDictionary(vo => vo.code);
			HomeBannerMasterDic = HomeBannerMasterVOs.ToDictionary(vo => vo.code);
			ShopHelpMasterDic = ShopHelpMasterVOs.ToDictionary(vo => vo.code);
			AvatarMasterDic = AvatarMasterVOs.ToDictionary(vo => vo.code);
			DropBonusLevelMasterDic = DropBonusLevelMasterVOs.ToDictionary(vo => vo.level);
			RaidMasterDic = RaidMasterVOs.ToDictionary(vo => vo.code);
			RankingCategoryMasterDic = RankingCategoryMasterVOs.ToDictionary(vo => vo.code);
			LoginBonusMasterDic = LoginBonusMasterVOs.ToDictionary(vo => vo.code);
			BingoMasterDic = BingoMasterVOs.ToDictionary(vo => vo.code);
			HuntingMasterDic = HuntingMasterVOs.ToDictionary(vo => vo.code);
			EnemyGroupPickMasterDic = EnemyGroupPickMasterVOs.ToDictionary(vo => vo.code);
			TitleMasterDic = TitleMasterVOs.ToDictionary(vo => vo.code);
			EmblemMasterDic = EmblemMasterVOs.ToDictionary(vo => vo.code);
			EmblemProductMasterDic = EmblemProductMasterVOs.ToDictionary(vo => vo.code);
			EmblemRankMasterDic = EmblemRankMasterVOs.ToDictionary(vo => vo.rank);
		}

		/// <summary>
		/// The inner dictionary for a group is created by that group's first row. A later row with
		/// the same exp_group and level replaces the earlier next_exp, so the last row in list
		/// order wins.
		/// </summary>
		private Dictionary<int, Dictionary<int, int>> BuildNextJobExpMasterDic(List<JobLevelMasterVO> jobLevelMasterVOs)
		{
			Dictionary<int, Dictionary<int, int>> nextJobExpMasterDic = new Dictionary<int, Dictionary<int, int>>();
			foreach (JobLevelMasterVO masterVO in jobLevelMasterVOs)
			{
				if (!nextJobExpMasterDic.ContainsKey(masterVO.exp_group))
				{
					nextJobExpMasterDic[masterVO.exp_group] = new Dictionary<int, int>();
				}
				nextJobExpMasterDic[masterVO.exp_group][masterVO.level] = masterVO.next_exp;
			}

			return nextJobExpMasterDic;
		}

		/// <summary>
		/// Uses Add rather than the indexer, so two rows whose codes map to the same base code and
		/// share a level raise ArgumentException and abort Initialize.
		/// </summary>
		private Dictionary<int, Dictionary<int, JobAttributeMasterVO>> BuildJobAttributeMasterDic(List<JobAttributeMasterVO> jobAttributeMasterVOs)
		{
			var JobAttributeMasterDic = new Dictionary<int, Dictionary<int,  JobAttributeMasterVO>>();

			//code + level でデータが登録されているものをbaseCodeとevolutionNumに分解して辞書に登録
			foreach (JobAttributeMasterVO vo in jobAttributeMasterVOs)
			{
				// Rows whose codes give the same base code collect into one inner dictionary,
				// indexed by level.
				int baseCode = JobAttributeMasterVO.GetBaseCode(vo.code);
				if(JobAttributeMasterDic.ContainsKey(baseCode)){
					JobAttributeMasterDic[baseCode].Add(vo.level, vo);
				} else {
					JobAttributeMasterDic[baseCode] = new Dictionary<int, JobAttributeMasterVO>();
					JobAttributeMasterDic[baseCode].Add(vo.level, vo);
				}
			}

			return JobAttributeMasterDic;
		}

		/// <summary>
		/// A key ring with no composing rows gets no entry, so reading it with the indexer throws
		/// KeyNotFoundException rather than returning an empty list.
		/// </summary>
		private Dictionary<int, List<KeyRingComposingMasterVO>> BuildKeyRingComposingMasterDic(List<KeyRingComposingMasterVO> keyRingComposingMasterVOs)
		{
			Dictionary<int, List<KeyRingComposingMasterVO>> result = new Dictionary<int, List<KeyRingComposingMasterVO>>();
			foreach (KeyRingComposingMasterVO vo in keyRingComposingMasterVOs)
			{
				if (!result.ContainsKey(vo.key_ring_code))
				{
					result[vo.key_ring_code] = new List<KeyRingComposingMasterVO>();
				}

				// Rows are appended and never replaced, so duplicate rows for one key ring are all
				// kept.
				result[vo.key_ring_code].Add(vo);
			}

			return result;
		}
	}
}
