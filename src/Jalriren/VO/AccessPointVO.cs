/*
 * Holds the connection target for the client. status chooses between maintenance, forced update
 * and a normal connection, and message travels with it.
 */
namespace Jalriren.VO
{
	/// <summary>
	/// 接続先情報。status以外のホスト情報はServerConfig.SetConfigFromで設定に移される。
	/// </summary>
	public class AccessPointVO
	{
		/// <summary>statusの値。どちらでもなければ通常接続。</summary>
		public static class StatusType
		{
			public const int MAINTENANCE = 1;	//メンテナンス
			public const int FORCE_UPDATE = 2;	//強制アップデート
		}

		public int status;
		public string message;
		public string api_host;
		public string faye_url;
		public string asset_bundle_server;
		public string site_host;
		public string site_text_book;
		public string assets_version;
	}
}
