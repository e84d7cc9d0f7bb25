/*
 * Player fields that others can see, used by chat messages and extended by PlayerVO with the
 * player's own data.
 */
namespace Jalriren.VO
{
	/// <summary>
	/// 他プレイヤーにも見えるプレイヤー情報（チャット、同盟、ランキングなど）
	/// </summary>
	public class PlayerVOBase
	{
		public int id;
		public string name;
		public int rank;
		public string display_id;
		public int favorite_appearance_code;
		public int setting_title_code;
		public int guild_id;			//0なら未所属
		public string guild_name;
	}
}
