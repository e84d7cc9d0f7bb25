namespace Jalriren.VO
{
	/// <summary>
	/// 人形（キーリング）の並び順。SortStatus.keyRing_sort_type の値。
	/// </summary>
	public static class KeyRingSortType
	{
		public const int ID = 0;	//入手順
	}
}
