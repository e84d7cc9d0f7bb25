using Jalriren.VO;

namespace Jalriren.Battle
{
	/// <summary>
	/// バトルの種別定義
	/// </summary>
	public static class BattleDef
	{
		/// <summary>
		/// クエスト（エリア）のバトル。ソロで戦う。
		/// </summary>
		public const BattleVO.BattleType QUEST_BATTLE = BattleVO.BattleType.SOLO;
	}
}
