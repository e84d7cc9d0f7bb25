/*
 * Master row for a quest. kind picks the goal type, kind_code its target and kind_amount the
 * count, while category and position decide where it is listed.
 */
using System;

namespace Jalriren.VO
{
	/// <summary>
	/// クエスト（デイリー・ウィークリーなど）のマスター。
	/// </summary>
	[Serializable]
	public class QuestMasterVO
	{
		/// <summary>達成条件の種別。kind_codeはその対象（アイテム、エリア、敵グループなど）</summary>
		public enum KIND
		{
			POSSESSION = 1,		//所持
			ENHANCEMENT = 2,	//強化
			SPEED_RUN = 3,		//百鬼夜行
			RAID = 4,			//協力戦
			AREA = 5,			//エリアクリア
			MAIN_AREA = 6,		//メインストーリー
			SHIKIHIME_AREA = 7,	//式姫ストーリー
			KEYRING = 8,		//キーリング錬成
			GACHA = 9,			//ガチャ
		}

		public int code;
		public string name;
		public int kind;
		public int kind_code;
		public int kind_amount;			//達成に必要な数。0なら数を持たない
		public int category;			//0デイリー 1ウィークリー 2進捗クエスト 3イベントクエスト 4式姫クエスト
		public int position;			//並び順
		public int shikihime_code;
		public int reward_item_code;
		public int reward_item_amount;
		public string beginning_at;
		public string end_at;

		/// <summary>終わりがなければ DateTime.MaxValue</summary>
		public DateTime end_at_dateTime
		{
			// DateTime.Parse uses the current culture. A null or empty end_at means the quest
			// never ends.
			get { return !string.IsNullOrEmpty(end_at) ? DateTime.Parse(end_at) : DateTime.MaxValue; }
		}
	}
}
