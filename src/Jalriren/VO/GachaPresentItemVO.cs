namespace Jalriren.VO
{	/// <summary>
	/// ガチャで提供される贈り物
	/// </summary>
	public class GachaPresentItemVO
	{
		public ItemVO itemVO;
		public UnitVO unitVO;
		public int require_count; //条件回数
		public int reward_item_count; //アイテム個数

		/// <summary>
		/// 形代フラグ
		/// </summary>
		public bool katagami_flg{
			get{
				// Always false.
				return false;
			}
		}

		/// <summary>
		/// アイテム名 x個数
		/// </summary>
		public string item_name_with_count{
			get {
				// Example: 「name」x3. Needs itemVO and its master to be non-null.
				return "「"+itemVO.master.name+ "」x" + reward_item_count;
			}
		}
	}
}
