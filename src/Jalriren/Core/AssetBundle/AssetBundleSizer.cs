/*
 * Works out the total download size for a set of asset bundles. It fetches a size list from the
 * bundle download URL and sums the sizes of the requested names. The work runs as a coroutine on
 * App.Instance, and the total arrives through the callback rather than as a return value.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Jalriren.Core.AssetBundle {
	public class AssetBundleSizer {
		/// <summary>ファイル名</summary>
		public const string FILENAME = "size.csv";

		/// <summary>
		/// ダウンロードサイズを求める
		/// </summary>
		/// <param name="assetBundleNames">求めたいアセットアイテムのリスト</param>
		/// <param name="onComplete">処理完了後に呼び出すイベント</param>
		public static void LoadDownloadSize(List<string> assetBundleNames, Action<int> onComplete) {
			App.Instance.StartCoroutine( LoadDownloadSizeEnumerator( assetBundleNames, onComplete ) );
		}

		/// <summary>
		/// ダウンロードサイズを求める
		/// </summary>
		/// <param name="assetBundleNames">求めたいアセットアイテムのリスト</param>
		/// <param name="onComplete">処理完了後に呼び出すイベント</param>
		private static IEnumerator LoadDownloadSizeEnumerator(List<string> assetBundleNames, Action<int> onComplete) {
			var assetBundleSizes = new Dictionary<string, int>();
			// If the download fails, the dictionary stays empty and the callback still fires, with
			// 0.
			yield return LoadAssetBundleSizes(assetBundleSizes);

			// ダウンロードサイズの合計値
			int downloadSize = CalcDownloadSize(assetBundleNames, assetBundleSizes);

			// 完了通知
			onComplete( downloadSize );
		}

		// AssetBundleのサイズ一覧を取得
		private static IEnumerator LoadAssetBundleSizes(Dictionary<string, int> assetBundleSizes) {
			UnityWebRequest request = UnityWebRequest.Get( Path.Combine(AssetBundleManager.BaseDownloadingURL, FILENAME) );
			yield return request.SendWebRequest();
			// Check for errors on the request, this generally means a connection based error
			Debug.Log("Downloading size.csv... isDone:" + request.isDone + " isHttpError:" + request.isHttpError + " isNetworkError:" + request.isNetworkError);
			if ( request.isHttpError || request.isNetworkError ) {
				Debug.LogError("Failed download size.csv: " + request.error);
				yield break;
			}

			// size.csvをパース（ダウンロード通信は終わっている前提）
			StringReader reader = new StringReader(request.downloadHandler.text);
			while ( reader.Peek() > -1 ) {
				// Each line is read as name,size. A line without a comma throws on values[1], and
				// a non-numeric size throws in Int32.Parse.
				string[] values = reader.ReadLine().Split(',');
				string name = values[0];
				string sizeStr = values[1];

				// A duplicate name keeps its first size; later ones are only logged.
				if ( !assetBundleSizes.ContainsKey(name) ) {
					assetBundleSizes.Add( name, Int32.Parse(sizeStr) );
				} else {
                    Debug.LogError("同じAssetBundle名が存在しています！");
                }
			}
			reader.Close();
		}

		// ダウンロードサイズの合計値を求める
		private static int CalcDownloadSize(List<string> assetBundleNames, Dictionary<string, int> assetBundleSizes) {
			int downloadSize = 0;
			// Names missing from the list add nothing, and a repeated name is counted each time.
			// For example, sizes a=100 and b=50 with the request [a, c, a] give 200.
			foreach ( string assetBndleName in assetBundleNames ) {
				int size = 0;
				if ( assetBundleSizes.TryGetValue(assetBndleName, out size) ) {
					downloadSize += size;
				}
			}
			return downloadSize;
		}
	}
}
