namespace Jalriren.VO
{
	/// <summary>
	/// ガチャ結果画面のアイテム
	/// </summary>
	public class GachaResultItemVO
	{
		public ItemVO itemVO;
		/// <summary>
		/// Set from the server result and used as the new-item mark on the result screen.
		/// </summary>
		public bool is_new; //itemがすでに持っているアイテムならtrue
	}
}
