namespace Jalriren.Core
{
	/// <summary>
	/// 庭に出る影（エリア）の状態。myGardenAreaCode が 0 なら自分の庭に影は無い。
	/// </summary>
	public class GardenAreaStatus : SavableSingleton<GardenAreaStatus>
	{
		// 自分の庭に出ている影のエリア
		public int myGardenAreaCode = 0;

		// 訪問中の他人の庭のプレイヤー
		public int otherGardenUserID = 0;

		// 他人の庭を訪れた回数
		public int otherGardenVisitCount = 0;

		// 他人の庭に影が出る確率（%）
		public int otherGardenPopShadowRatio = 10;
	}
}
