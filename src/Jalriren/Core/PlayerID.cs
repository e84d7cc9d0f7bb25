namespace Jalriren.Core
{
	/// <summary>
	/// 最後に読み込んだ自分のプレイヤーの表示 ID
	/// </summary>
	public class PlayerID : SavableSingleton<PlayerID>
	{
		public string playerID = string.Empty;
	}
}
