/*
 * Plain result row holding one faction's first, second and third placed codes.
 */
namespace Jalriren.VO{
	public class LotteryVO
	{
		//フィールド
		/// <summary>勢力コード</summary>
		public int team_kind;
		/// <summary>第１位の型姫番号</summary>
		public int first_code;
		/// <summary>第２位の型姫番号</summary>
		public int second_code;
		/// <summary>第３位の型姫番号</summary>
		public int third_code;
	}
}
