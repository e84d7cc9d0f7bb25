/*
 * Describes one raid recruitment room. Plain fields hold the room data from the server, while
 * status, the scene-loaded flag and the player list are UniRx reactive values that observers
 * subscribe to. The derived lookups go through the raid master chosen by raid_code and then use
 * the stored difficulty, so both must match entries in the master data before those members are
 * read.
 */
using System;
using UniRx;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// レイドの募集（ルーム）。statusはFayeの通知でも変わる。
	/// </summary>
	public class MatchingVO
	{
		/// <summary>statusの値</summary>
		public static class STATUS
		{
			public const int READY = 2;		//準備完了
			public const int BATTLING = 3;	//バトル開始
			public const int CLOSE = 4;		//募集終了
			public const int QUIT = 5;		//募集者が抜けた
			public const int KICKED = 6;	//退室させられた
			public const int TIMEOUT = 7;	//タイムアウト
		}

		public int id;
		public int raid_code;
		public int difficulty;
		public int owner_id;
		public string owner_name;
		public int owner_setting_title_code;
		public int member_count;
		public int matching_player_max;
		public int matching_player_min;
		public int left_sec;			//募集の残り秒数（receiveDate時点）
		public bool has_sword_unit;
		public float published_time;	//最後に反映したupdate_memberの送信時刻
		public bool is_event;
		public string secret_key;
		public DateTime receiveDate;

		public ReactiveProperty<int> status = new ReactiveProperty<int>(0);
		public ReactiveProperty<bool> isJoinRoomSceneLoaded = new ReactiveProperty<bool>(false);
		public ReactiveCollection<RaidPlayerVO> raidPlayers = new ReactiveCollection<RaidPlayerVO>();

		/// <summary>statusを作り直したあとに呼ぶ。ルーム画面の読み込み済みフラグも戻す</summary>
		public void InitReactiveProperty()
		{
			// Assigning a new instance, instead of setting Value, leaves existing subscribers
			// attached to the old property, so observers must subscribe again to the new one.
			isJoinRoomSceneLoaded = new ReactiveProperty<bool>(false);
		}

		/// <summary>
		/// The master is looked up on every access and is never cached.
		/// </summary>
		private RaidMasterVO raidMasterVO { get { return MasterVO.Instance.RaidMasterDic[raid_code]; } }

		public EnemyUnitMasterVO enemyUnitMasterVO
		{
			get { return raidMasterVO.EnemyUnitMasterFromDifficulty((RaidMasterVO.Difficulty)difficulty); }
		}

		/// <summary>この難易度の敵グループにボーナスドロップがあるか</summary>
		public bool hasBonusDrop()
		{
			// Goes from the raid master to this difficulty's enemy group code and then to that
			// group's bonus-drop check. A difficulty without a group gets code 0 from
			// GetDifficultyEnemyGroupCode, and 0 is then used as the key here.
			return App.core.enemyGroupMasterVOs[raidMasterVO.GetDifficultyEnemyGroupCode(difficulty)].hasBonusDropItem();
		}
	}
}
