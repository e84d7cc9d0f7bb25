namespace Jalriren.Battle
{
	/// <summary>
	/// バトルの共通データ
	/// </summary>
	public static class BattleData
	{
		/// <summary>
		/// パーティの配置（BattlePartyVO.party_index）。0以下は控え、FRIEND以上が戦闘中。
		/// </summary>
		public enum PARTY
		{
			FRIEND = 1,		// 味方（戦闘中パーティの先頭）
		}
	}
}
