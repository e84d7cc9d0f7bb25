using Jalriren.Core;
using UnityEngine;
using UniLinq;

namespace Jalriren.VO
{
	///<summary>
	///グループチャットのメンバー
	///</summary>
	public class GroupChatMemberVO
	{
		/// <summary>
		/// An applicant has status 1 and a full member status 2.
		/// </summary>
		public static int STATUS_APPLICATION = 1;
		public static int STATUS_MEMBER = 2;
		public int group_chat_id;

		///<summary>
		///リーダーフラグ
		///</summary>
		public bool owner_flg;
		///<summary>
		///サブリーダーフラグ
		///</summary>
		public bool sub_leader_flg;
		///<summary>
		///プレイヤーVO
		///</summary>
		public PlayerVO playerVO;
		///<summary>
		///ログインフラグ
		///</summary>
		public bool player_login;

		///<summary>
		///ステータス
		///</summary>
		public int status;


	}
}
