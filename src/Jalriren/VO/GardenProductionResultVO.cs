/*
 * Garden production outcome: a KIND_ value, an amount and an optional item.
 */
namespace Jalriren.VO
{
	/// <summary>
	/// 庭の生産結果のVO
	/// </summary>
	public class GardenProductionResultVO
	{
		public static int KIND_ITEM		= 1;
		public static int KIND_MONEY	= 2;
		public static int KIND_SOUL		= 3;

		public int kind;
		public int num;
		public ItemVO itemVO;
	}
}
