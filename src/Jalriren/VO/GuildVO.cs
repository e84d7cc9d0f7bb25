using System;
using System.Collections.Generic;
using UniLinq;
using Jalriren.Core;

namespace Jalriren.VO
{
	/// <summary>
	/// ギルドVO
	/// </summary>
	public class GuildVO
	{
		/// <summary>
		/// ギルドポリシー
		/// </summary>
		public enum POLICY
		{
			PUBLIC = 0, //公開
			PRIVATE = 1, //非公開
		}
		
		/// <summary>
		/// 募集対象
		/// </summary>
		public enum TARGET
		{
			PRIVATE		= 0, //非公開
			BEGINNER	= 1,  //初心者歓迎
			SENIOR		= 2,  //上級者求む 
			ANYONE		= 3,  //誰でも
		}

		/// <summary>
		/// アクティブ状態
		/// </summary>
		public enum STATUS
		{
			PRIVATE	= 0,
			LOOSELY	= 1, // のんびりチャレンジ
			SEVERELY= 2, // しっかりチャレンジ
		}

		/// <summary>
		/// アクティブ時間
		/// </summary>
		public enum TIME
		{
			PRIVATE	= 0,
			MORNING = 1, // 朝活
			NOON	= 2, // 昼活
			NIGHT	= 3, //　夜活	
		}

        /// <summary>
        /// id
        /// </summary>
        public int id;
		
		/// <summary>
		/// display_id
		/// </summary>
		public string display_id;
		
		/// <summary>
		/// ギルド名
		/// </summary>
		public string name;
		
		/// <summary>
		/// ギルドポリシー
		/// </summary>
		public int policy;
		
		/// <summary>
		/// ギルドのアイコン
		/// </summary>
		public string icon_name;
		
		/// <summary>
		/// 最大ギルド人数
		/// </summary>
		public int max_member_count;
		
		/// <summary>
		/// ギルドの現在の人数
		/// </summary>
		public int member_count;
		
		/// <summary>
		/// ギルド有効
		/// </summary>
		public bool active;

        /// <summary>
        /// 作成者
        /// </summary>
        public string creator_online_id;

        /// <summary>
        /// ギルド連絡文
        /// </summary>
        public string message;
		
		/// <summary>
		/// メッセージ編集者
		/// </summary>
		public string message_update_by = string.Empty;
		
		/// <summary>
		/// メッセージ編集日付
		/// </summary>
		public string message_updated_at_str;
		
		/// <summary>
		/// メッセージ編集日付
		/// </summary>
		public DateTime message_updated_at {
			get {
                // Unset means MinValue. Malformed text throws on read.
                return !string.IsNullOrEmpty(message_updated_at_str) ? DateTime.Parse(message_updated_at_str) : DateTime.MinValue;
			}
		}


		
		/// <summary>
		///　ギルド募集文
		/// </summary>
		public string recruit_message;

		
		/// <summary>
		/// ギルド募集文編集者
		/// </summary>
		public string recruit_message_updated_by = string.Empty;
		
		/// <summary>
		/// ギルド募集文編集日付
		/// </summary>
		public string recruit_message_updated_at_str;
		
		/// <summary>
		/// ギルド募集文編集日付
		/// </summary>
		public DateTime recruit_message_updated_at {
			get {
				return !string.IsNullOrEmpty(recruit_message_updated_at_str) ? DateTime.Parse(recruit_message_updated_at_str) : DateTime.MinValue;
			}
		}


		/// <summary>
		/// 募集対象
		/// </summary>
		public int recruit_target;
		
		
		/// <summary>
		/// ギルドアクティブ
		/// </summary>
		public int active_status;
		
		/// <summary>
		/// ギルドアクティブ時間
		/// </summary>
		public int active_time;

		public List<GuildMemberVO> guild_member_vos = new List<GuildMemberVO>();

		public List<GuildInitationVO> guild_invitation_vos = new List<GuildInitationVO>();

		/// <summary>
		/// 非公開ギルドかどうか
		/// </summary>
		public bool is_private {
			// Any policy other than 0 or 1 makes both is_private and is_public false.
			get{ return policy == (int)POLICY.PRIVATE; }
		}
		
		/// <summary>
		/// 公開ギルドかどうか
		/// </summary>
		public bool is_public {
			get{ return policy == (int)POLICY.PUBLIC; }
		}

		public bool am_i_owner {
			get {
				int playerID = App.core.playerVO.id;
				// Matches on the current player's id. A member whose player_vo is null throws
				// here.
				GuildMemberVO memberVO = guild_member_vos.FirstOrDefault (a => a.player_vo.id == playerID);
				return memberVO != null && memberVO.role == GuildMemberVO.OWNER;
			}
		}
		
		public bool am_i_admin {
			get {
				int playerID = App.core.playerVO.id;
				GuildMemberVO memberVO = guild_member_vos.FirstOrDefault (a => a.player_vo.id == playerID);
				// An owner also counts as an admin.
				return memberVO != null && (memberVO.role == GuildMemberVO.ADMIN || memberVO.role == GuildMemberVO.OWNER);
			}
		}

		public bool is_my_guild {
			get {
				int playerID = App.core.playerVO.id;
				GuildMemberVO memberVO = guild_member_vos.FirstOrDefault (a => a.player_vo.id == playerID);
				return memberVO != null;
			}
		}

		/// <summary>
		/// 募集対象（文字列）
		/// </summary>
		public string recruit_target_sentence {
			get {
				// Defaults to 非公開, so 0 and any unknown value both show as private.
				string result = "非公開";
				switch (recruit_target) {
				case (int)TARGET.BEGINNER:
					result = "初心者歓迎";
					break;
				case (int)TARGET.SENIOR:
					result = "上級者求ム";
					break;
				case (int)TARGET.ANYONE:
					result = "誰でも歓迎";
					break;
				}
				return result;
			}
		}
		
		/// <summary>
		/// アクティブ状態（文字列）
		/// </summary>
		public string active_status_sentence {
			get {
				// Values outside LOOSELY and SEVERELY show 非公開.
				string result = "非公開";
				switch (active_status) {
				case (int)STATUS.LOOSELY:
					result = "のんびり";
					break;
				case (int)STATUS.SEVERELY:
					result = "しっかり";
					break;
				}
				return result;
			}
		}
		
		/// <summary>
		/// アクティブ時間（文字列）
		/// </summary>
		public string active_time_sentence {
			get {
				// Any value other than 1–3 shows 非公開.
				string result = "非公開";
				switch (active_time) {
				case (int)TIME.MORNING:
					result = "朝活";
					break;
				case (int)TIME.NOON:
					result = "昼活";
					break;
				case (int)TIME.NIGHT:
					result = "夜活";
					break;
				}
				return result;
			}
		}
	}
}
