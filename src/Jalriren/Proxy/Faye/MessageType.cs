namespace Jalriren.Proxy.Faye
{
	/// <summary>
	/// チャットのメッセージの種類（MessageVO.message_type）。ガチャの告知はワールドチャットに出る。
	/// </summary>
	public enum MessageType
	{
		GENERAL = 1,	// ワールド
		GUILD = 2,
		PERSONAL = 3,
		QUESTION = 4,
		GACHA = 11,		// システムメッセージ（ガチャの告知）
	}
}
