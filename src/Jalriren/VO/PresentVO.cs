/*
 * A gift that carries attach_num of item attach_code, with display strings prepared for its
 * deadline and receipt time.
 */
namespace Jalriren.VO
{
	/// <summary>
	/// 贈り物。attach_codeのアイテムがattach_num個入っている。
	/// </summary>
	public class PresentVO
	{
		public int id;
		public int attach_code;
		public int attach_num;
		public string subject;
		public string time_limit_words;		//受け取り期限の表示文
		public string received_at_words;	//受け取った日時の表示文
		public ItemVO itemVO;

		/// <summary>
		/// Reads itemVO.master, so itemVO must be set before isApItem is used.
		/// </summary>
		public bool isApItem { get { return itemVO.master.kind == (int)ItemMasterVO.ITEM_KIND.AP; } }
	}
}
