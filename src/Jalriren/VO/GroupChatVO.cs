using Jalriren.Core;

namespace Jalriren.VO
{	/// <summary>
	/// グループチャットVO 
	/// </summary>
	public class GroupChatVO
	{
		/// <summary>
		/// ID
		/// </summary>
		public int id;
		
		/// <summary>
		/// 名前
		/// </summary>
		public string name;
		
		/// <summary>
		/// オーナーの名前
		/// </summary>
		public string owner_name;
		
		/// <summary>
		/// メンバー人数
		/// </summary>
		public int members_count;
		
		/// <summary>
		/// 自分のステータス
		/// </summary>
		public int my_status;
    }
}
