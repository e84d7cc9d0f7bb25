/*
 * Holds endpoints and session values in one lazily created instance. The constructor fills every
 * endpoint from defaultServer. SetConfig (login response) and SetConfigFrom (access point) then
 * replace only the values they carry, while SetConfigFromDebugInput rebuilds all endpoints from
 * one host. assetsVersion starts empty and changes only when a response supplies one;
 * authenticityToken and time stay null until a login response carries them.
 */
using System;
using UnityEngine;
using LitJson;
using Jalriren.VO;

namespace Jalriren.Core {
	/// <summary>
	/// 接続先（API、Faye、アセットバンドル、サイト）とログインで受け取るセッション情報。
	/// 既定の接続先は環境変数 JALRIREN_SERVER（host または host:port、既定 127.0.0.1:3000）で、
	/// アクセスポイントやログインの返答に値があればそれで上書きする。
	/// </summary>
	public class ServerConfig {
		/// <summary>既定の接続先を決める環境変数</summary>
		public const string SERVER_ENV = "JALRIREN_SERVER";
		private const string DEFAULT_HOST = "127.0.0.1";
		private const int DEFAULT_PORT = 3000;

		private static ServerConfig _instance;

		public static ServerConfig Instance {
			get {
				if (_instance == null) {
					_instance = new ServerConfig();
				}
				return _instance;
			}
		}

		/// <summary>公式サイト（外部ブラウザで開く）</summary>
		public static string SITE_URL {
			get { return Instance.siteHost; }
		}

		/// <summary>図鑑（外部ブラウザで開く）</summary>
		public static string ENCYCLOPEDIA_URL {
			get { return Instance.siteHost + "/encyclopedia"; }
		}

		/// <summary>API の接続先。スキームとポートを含み、末尾に / を付けない（例 http://127.0.0.1:3000）</summary>
		public string apiHost { get; set; }
		public string fayeUrl { get; private set; }
		/// <summary>アセットバンドルの置き場所。末尾は /（この後にプラットフォーム名が付く）</summary>
		public string assetBundleServer { get; private set; }
		/// <summary>暗号化された返答の鍵の元</summary>
		public string assetsVersion { get; private set; }
		public string authenticityToken { get; private set; }
		public string siteHost { get; private set; }
		/// <summary>指南書のページ</summary>
		public string siteTextBook { get; private set; }
		/// <summary>ログイン時のサーバー時刻。受け取るまでは null</summary>
		public string time { get; private set; }
		/// <summary>time を受け取った時の Time.realtimeSinceStartup</summary>
		public float realtimeSinceStartup { get; private set; }

		/// <summary>この機械の接続先: 環境変数 JALRIREN_SERVER、無ければ 127.0.0.1（既定のポート）</summary>
		public static string defaultServer {
			get {
				var server = Environment.GetEnvironmentVariable(SERVER_ENV);
				return string.IsNullOrEmpty(server) ? DEFAULT_HOST : server;
			}
		}

		private ServerConfig() {
			SetHosts(defaultServer);
			// Set after SetHosts, which never touches assetsVersion, so it starts as an empty
			// string rather than null.
			assetsVersion = string.Empty;
		}

		/// <summary>
		/// ログイン（users/login、users/debug_login）の返答から設定する。client_id はローダーに渡し、
		/// 返答に無ければ null にする（プレイヤー未作成）。接続先は返答にある時だけ変える。
		/// </summary>
		public void SetConfig(JsonData json) {
			// Unlike the token and time below, this is assigned even when missing, so an earlier
			// client_id is replaced with null.
			App.loader.client_id = GetString(json, "client_id");

			var token = GetString(json, "authenticity_token");
			if (token != null) {
				authenticityToken = token;
			}

			var serverTime = GetString(json, "time");
			if (serverTime != null) {
				time = serverTime;
				// Stored alongside time, so the real time elapsed since the server time arrived
				// can be measured.
				realtimeSinceStartup = Time.realtimeSinceStartup;
			}

			// Absent keys pass null, which keeps the current values because the six-argument
			// SetHosts skips null or empty ones.
			SetHosts(
				GetString(json, "api_host"),
				GetString(json, "faye_url"),
				GetString(json, "asset_bundle_server"),
				GetString(json, "site_host"),
				GetString(json, "site_text_book"),
				GetString(json, "assets_version"));
		}

		/// <summary>
		/// アクセスポイントの返答から接続先を設定する。空の値は今の設定のまま。
		/// </summary>
		public void SetConfigFrom(AccessPointVO vo) {
			SetHosts(vo.api_host, vo.faye_url, vo.asset_bundle_server, vo.site_host, vo.site_text_book, vo.assets_version);
		}

		/// <summary>
		/// デバッグログインで入力されたホスト（ポートが無ければ既定のポート）をすべての接続先にする。
		/// </summary>
		public void SetConfigFromDebugInput(string host) {
			SetHosts(host);
		}

		/// <summary>
		/// 1 台のサーバー（host または host:port）に API、Faye、アセットバンドル、サイトを置く。
		/// 例 "127.0.0.1" から http://127.0.0.1:3000、ws://127.0.0.1:3000/faye、
		/// http://127.0.0.1:3000/asset_bundles/ を作る。
		/// </summary>
		private void SetHosts(string server) {
			var hostAndPort = server.Contains(":") ? server : server + ":" + DEFAULT_PORT;
			var http = "http://" + hostAndPort;
			apiHost = http;
			fayeUrl = "ws://" + hostAndPort + "/faye";
			assetBundleServer = http + "/asset_bundles/";
			siteHost = http;
			siteTextBook = http + "/textbook";
		}

		/// <summary>
		/// Each value replaces the current one only when it is non-empty, so a partial response
		/// changes only what it contains.
		/// </summary>
		private void SetHosts(string api, string faye, string assetBundle, string site, string textBook, string version) {
			if (!string.IsNullOrEmpty(api)) {
				apiHost = api;
			}
			if (!string.IsNullOrEmpty(faye)) {
				fayeUrl = faye;
			}
			if (!string.IsNullOrEmpty(assetBundle)) {
				assetBundleServer = assetBundle;
			}
			if (!string.IsNullOrEmpty(site)) {
				siteHost = site;
			}
			if (!string.IsNullOrEmpty(textBook)) {
				siteTextBook = textBook;
			}
			if (!string.IsNullOrEmpty(version)) {
				assetsVersion = version;
			}
		}

		private static string GetString(JsonData json, string key) {
			// Missing keys and JSON null both give null; any other value is returned as text, so a
			// number such as 3 becomes "3".
			if (!json.Keys.Contains(key) || json[key] == null) {
				return null;
			}
			return json[key].ToString();
		}
	}
}
