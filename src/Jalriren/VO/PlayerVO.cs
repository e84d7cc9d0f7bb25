/*
 * The player's own state: currency, stamina, rank progress, story progress and owned collections,
 * built on the public fields of PlayerVOBase. The helper methods check this state against master
 * data in MasterVO.Instance and App.core, so that data must be loaded before they are called.
 * Static members report the running platform for requests to the server, and CheckLimitOver clamps
 * money and ap after they change.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// 自分のプレイヤー情報（/api/players.json）。App.core.playerVO に1つだけあり、読み込みのたびに上書きされる。
	/// </summary>
	public class PlayerVO : PlayerVOBase
	{
		public enum OS_TYPE
		{
			IOS = 1,
			ANDROID = 2,
		}

		/// <summary>games/init の status がこの値ならプロローグから始める</summary>
		public const int STATUS_PROLOGUE = 1;

		public static OS_TYPE osType
		{
			// Every platform other than iPhone counts as Android, including the editor and desktop
			// builds.
			get { return Application.platform == RuntimePlatform.IPhonePlayer ? OS_TYPE.IOS : OS_TYPE.ANDROID; }
		}

		/// <summary>access_points に送るOSの名前</summary>
		public static string osTypeKey
		{
			get { return osType == OS_TYPE.IOS ? "ios" : "android"; }
		}

		public int ap;
		public int max_ap;
		public int money;
		public int point;				//神霊石（有償+無償）
		public int free_point;
		public int paid_point;
		public int rank_exp;
		public int current_rank_exp;	//今のランクになってからの経験値
		public int next_rank_up_exp;	//次のランクまでに必要な経験値
		public int current_area_code;	//メインストーリーの進行度
		public int max_key_ring_count;
		public int comeback_campaign_status;
		public int vote_event_status;
		public bool isFirst;			//はじめてのプレイ（ガーデンのチュートリアル前）
		public string player_ch;
		public string player_battle_ch;
		public string player_private_chat_ch;
		public DateTime last_accessed_at;
		public QuestVO next_challenge_quest;

		public List<KeyRingVO> keyRings = new List<KeyRingVO>();
		public List<EmblemVO> emblems = new List<EmblemVO>();
		public List<AvatarVO> avatars = new List<AvatarVO>();
		public List<AreaVO> areas = new List<AreaVO>();
		public List<RegionVO> charRegions = new List<RegionVO>();
		public List<BlockVO> blocked_players = new List<BlockVO>();
		public Dictionary<int, TowerVO> towers = new Dictionary<int, TowerVO>();
		public Dictionary<int, GachaVO> gachas = new Dictionary<int, GachaVO>();
		public Dictionary<int, EventVO> events = new Dictionary<int, EventVO>();
		public Dictionary<int, SubStoryVO> sub_stories = new Dictionary<int, SubStoryVO>();
		/// <summary>キーはチュートリアル種別の数字の文字列</summary>
		public Dictionary<string, bool> unlocked_tutorials = new Dictionary<string, bool>();

		/// <summary>
		/// An alias, so rank_up_exp and next_rank_up_exp read and write the same field.
		/// </summary>
		public int rank_up_exp { get { return next_rank_up_exp; } set { next_rank_up_exp = value; } }

		/// <summary>
		/// お気に入りの見た目の式姫。アバターの見た目ならそのアバターの式姫。どちらもなければ null。
		/// </summary>
		public ShikihimeMasterVO favoriteShikihimeMasterVO
		{
			get
			{
				// The favorite appearance code is tried against characters first, then against
				// avatars. An avatar match is mapped to its character through shikihime_code.
				var shikihime = MasterVO.Instance.ShikihimeMasterVOs.FirstOrDefault(vo => vo.appearance_code == favorite_appearance_code);
				if (shikihime != null)
				{
					return shikihime;
				}
				var avatar = MasterVO.Instance.AvatarMasterVOs.FirstOrDefault(vo => vo.appearance_code == favorite_appearance_code);
				return avatar == null ? null : MasterVO.Instance.ShikihimeMasterDic[avatar.shikihime_code];
			}
		}

		public bool IsUnlockTutorial(int kind)
		{
			bool unlocked;
			// A missing key and a stored false both count as locked. Keys are the kind written as
			// a decimal string, so 3 becomes "3".
			return unlocked_tutorials.TryGetValue(kind.ToString(), out unlocked) && unlocked;
		}

		public void UnlockTutorial(int kind)
		{
			// Overwrites any stored value, so calling it twice leaves the same state.
			unlocked_tutorials[kind.ToString()] = true;
		}

		/// <summary>お金は所持上限、APは最大APまでに切り詰める</summary>
		public void CheckLimitOver()
		{
			// Caps money at the game-wide limit from gameInfoVO and leaves smaller values
			// unchanged.
			if (money > App.core.gameInfoVO.limit_money)
			{
				money = App.core.gameInfoVO.limit_money;
			}
			// For example, ap 120 with max_ap 100 becomes 100.
			if (ap > max_ap)
			{
				ap = max_ap;
			}
		}

		public void UpdateGuildInfo(int guild_id, string guild_name)
		{
			// Sets only the inherited guild fields. Per PlayerVOBase, a guild_id of 0 means no
			// guild.
			this.guild_id = guild_id;
			this.guild_name = guild_name;
		}

		/// <summary>イベントの進行度。まだ入っていなければ0</summary>
		public int current_event_area_code(int event_code)
		{
			EventVO eventVO;
			// An event with no entry reads as 0, the same value the sub-story lookup below uses
			// for no progress.
			return events.TryGetValue(event_code, out eventVO) ? eventVO.current_area_code : 0;
		}

		/// <summary>サブストーリーの進行度。まだ入っていなければ0</summary>
		public int current_sub_story_area_code(int sub_story_code)
		{
			SubStoryVO subStoryVO;
			return sub_stories.TryGetValue(sub_story_code, out subStoryVO) ? subStoryVO.current_area_code : 0;
		}

		/// <summary>
		/// 進行中のメインの地域。current_area_codeのエリアがなければ最初のメインの地域。
		/// </summary>
		public RegionMasterVO LatestMainRegionMaster()
		{
			AreaMasterVO areaMasterVO;
			// current_area_code is used only when that area exists and its region is of the main
			// kind. An area in another kind of region falls through to the fallback.
			if (App.core.areaMasterDic.TryGetValue(current_area_code, out areaMasterVO)
				&& App.core.regionMasterDic[areaMasterVO.region_code].kind == (int)RegionMasterVO.KIND.MAIN)
			{
				return App.core.regionMasterDic[areaMasterVO.region_code];
			}
			// The fallback is the main region with the lowest code, and at least one main region
			// must exist for First to return a value.
			return App.core.regionMasterDic.Values.Where(vo => vo.kind == (int)RegionMasterVO.KIND.MAIN).OrderBy(vo => vo.code).First();
		}

		/// <summary>
		/// NPCがホームに出てこられるか。メインストーリーがNPCの必要エリアまで進んでいれば true。
		/// </summary>
		public bool npcAbleToApperHome(int npc_code)
		{
			NpcMasterVO npcMasterVO;
			// Unknown NPC codes give false. The comparison is inclusive, so reaching exactly
			// required_area_code is enough.
			return App.core.npcMasterDic.TryGetValue(npc_code, out npcMasterVO) && current_area_code >= npcMasterVO.required_area_code;
		}
	}
}
