/*
 * Server-supplied game settings such as limits, intervals and campaign flags, plus shared static
 * constants and label tables for attributes, jobs, tribes, target kinds and screen size.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using UnityEngine;

namespace Jalriren.VO
{   
    /// <summary>
    /// ゲームで必要なhatenaのMasterValueを格納しているらしいクラスについての後付けclass
    /// </summary>
    [Serializable]
    public class GameInfoVO
    {
        /// <summary>
        /// 初期エリアコード
        /// </summary>
        public int game_start_area_code;

        public bool battle_restart;

        //庭の拡張数
        public int max_garden_shikihime_count;

        //庭のtweet text
        public string garden_tweet_text;

        public int max_shikihime_area_enterable_count;

        public int unit_max_num;

        public int limit_money;

        public int max_ap;

        public int increase_unit_max_num_by_item;

        public int increase_unit_max_num_shop_code;

        public int increase_friend_max_num_item_code;

        public int increase_friend_max_num_by_item;

        /// <summary>
        /// GachaVO.remainingTime computes from GachaMasterVO.FREE_GACHA_INTERVAL rather than from
        /// this field.
        /// </summary>
        public int free_gacha_interval_minutes;
        
        public int recover_ap_sec;

        public int matching_poll_interval;

        public int point_to_expand_key_ring_count;

        public int key_ring_count_to_be_expanded;

        public int paid_ap_power;

        public int paid_ap;

        public int max_active_ability_count;

        public int offset_hours_to_reset_login_bonus;

        public string comeback_campaign_image_path;

        public bool valentine_event_start_flag;

        public int expire_days_for_avatar_bonus_period;

        public int offset_hours_to_reset_todays_raid;
        
        public int  need_hours_to_revive_tower_unit;

        public int max_revivable_tower_unit_count;

        public int  need_hours_to_revive_hunting_unit;

        public int max_revivable_hunting_unit_count;

		public const int ATTRIBUTE_KIND_0	= 0;
		public const int ATTRIBUTE_KIND_1	= 1;
		public const int ATTRIBUTE_KIND_2	= 2;
		public const int ATTRIBUTE_KIND_3	= 3;
		public const int ATTRIBUTE_KIND_10	= 10;
		public const int ATTRIBUTE_KIND_11	= 11;
		public const int ATTRIBUTE_KIND_12	= 12;
		public const int ATTRIBUTE_KIND_20	= 20;
		public const int ATTRIBUTE_KIND_21	= 21;
		/// <summary>
		/// Sentinel for every attribute; it has no entry in SHIKIHIME_ATTR_LABEL.
		/// </summary>
		public const int ATTRIBUTE_KIND_ALL	= -1;
        /// <summary>
        /// Labels exist only for kinds 0, 10, 11, 12, 20 and 21; for 1, 2, 3 or -1 the indexer
        /// throws KeyNotFoundException, which TryGetValue avoids.
        /// </summary>
        public static readonly Dictionary<int, string> SHIKIHIME_ATTR_LABEL = new Dictionary<int, string>() {
			{0, "無"},
			{10, "火"},
			{11, "水"},
			{12, "風"},
			{20, "光"},
			{21, "闇"},
        };

		public const int JOB_KIND_SWORD	= 1;
		public const int JOB_KIND_SPEAR	= 2;
		public const int JOB_KIND_AXE	= 3;
		public const int JOB_KIND_BOW	= 4;
		public const int JOB_KIND_MAGIC	= 5;
		public const int JOB_KIND_HEAL	= 6;
		/// <summary>
		/// Indexed directly by job kind: JOB_KIND_SWORD (1) gives 刀, JOB_KIND_HEAL (6) gives 癒,
		/// index 0 gives 無; kinds above 6 fall outside the array.
		/// </summary>
		public static readonly string[] JOB_KIND_LABEL = {"無", "刀", "槍", "斧", "弓", "術", "癒"};

        public const int MATERIAL_ONLY_KEY_RING_CODE    = 999;
        public const int SELL_ONLY_KEY_RING_CODE        = 1000;
		
		public const int TRIBE_KIND_TUKUMOGAMI	= 1;
		public const int TRIBE_KIND_KEMONO	    = 2;
		public const int TRIBE_KIND_YOUJIN	    = 3;
		public const int TRIBE_KIND_ONI	        = 4;
		public const int TRIBE_KIND_SEIREI		= 5;
		public const int TRIBE_KIND_JAMUSHI		= 6;
		public const int TRIBE_KIND_TORI		= 7;

		/// <summary>
		/// Keyed by the TRIBE_KIND constants 1 to 7; any other value has no label.
		/// </summary>
		public static readonly Dictionary<int, string> TRIBE_KIND_LABEL = new Dictionary<int, string>() {
			{1, "付喪神"},
			{2, "獣"},
			{3, "妖人"},
			{4, "鬼"},
			{5, "精霊"},
			{6, "蛇虫"},
			{7, "鳥"},
        };

		/// <summary>
		/// Values 5, 8 and 9 are undefined; ally kinds are below 10 and enemy kinds start at 10.
		/// </summary>
		public const int TARGET_KIND_INVALID		= 0;
		public const int TARGET_KIND_ALLY_ONE		= 1;
		public const int TARGET_KIND_ALLY_PARTY	    = 2;
		public const int TARGET_KIND_ALLY_ALL		= 3;
		public const int TARGET_KIND_ALLY_SELF		= 4;
		public const int TARGET_KIND_ALLY_DEAD		= 6;
		public const int TARGET_KIND_ALLY_ALL_DEAD	= 7;
		public const int TARGET_KIND_ENEMY_ONE		= 10;
		public const int TARGET_KIND_ENEMY_ALL		= 11;

        // Reference screen size 1136x640
        public const int SCREEN_WIDTH = 1136;  // Screen width
        public const int SCREEN_HEIGHT = 640;  // Screen height

    }
}
