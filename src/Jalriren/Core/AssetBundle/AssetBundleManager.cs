/*
 * Keeps one persistent component that downloads bundles by name with WWW, turns finished downloads
 * into loaded bundles or error messages, and steps every pending operation each frame. Callers
 * start work through DownloadManifest, LoadAssetAsync or LoadAssetsAsync, which register a
 * download and add an operation. Update then moves finished downloads into m_LoadedAssetBundles or
 * m_DownloadingErrors before advancing operations, which read those dictionaries through
 * GetLoadedAssetBundle. A bundle name is never both loaded and downloading, since a download
 * starts only when it is in neither.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Jalriren.Core.AssetBundle {
	/// <summary>
	/// アセットバンドルを BaseDownloadingURL（ServerConfig.assetBundleServer + プラットフォーム名 + "/"）から
	/// ダウンロードして持つ。マニフェストはプラットフォーム名のバンドル。1 つのバンドルには、バンドル名の
	/// 最後の部分と同じ名前のアセットが 1 つ入っている（例 gameobject/char_chip/c_001 の c_001）。
	/// ダウンロードと読み込みの進行は、このコンポーネントの Update で毎フレーム進める。
	/// </summary>
	public class AssetBundleManager : MonoBehaviour {
		private static AssetBundleManager _instance;

		private AssetBundleManifest m_AssetBundleManifest;
		private Dictionary<string, UnityEngine.AssetBundle> m_LoadedAssetBundles = new Dictionary<string, UnityEngine.AssetBundle>();
		private Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
		/// <summary>
		/// CRC per bundle being downloaded, read when its WWW finishes; 0 skips the check in
		/// AssetBundle.LoadFromMemory.
		/// </summary>
		private Dictionary<string, uint> m_DownloadingCrcs = new Dictionary<string, uint>();
		/// <summary>
		/// Failure message per bundle; an entry makes GetLoadedAssetBundle return null and is
		/// cleared by UnloadAssetBundle or a new download.
		/// </summary>
		private Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
		/// <summary>
		/// Operations advanced each frame by Update until their own Update returns false.
		/// </summary>
		private List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

		/// <summary>
		/// Created on first use on a new GameObject that survives scene loads, so downloads and
		/// loaded bundles outlive scene changes.
		/// </summary>
		public static AssetBundleManager Instance {
			get {
				if (_instance == null) {
					var go = new GameObject("AssetBundleManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<AssetBundleManager>();
				}
				return _instance;
			}
		}

		public static string BaseDownloadingURL {
			get { return AssetBundlePaths.GetRelativePath() + AssetBundlePaths.GetPlatformFolderForAssetBundles() + "/"; }
		}

		/// <summary>
		/// マニフェストをダウンロードし直す。失敗してもエラーで終わる。
		/// </summary>
		public static AssetBundleDownloadOperation DownloadManifest() {
			var manager = Instance;
			string manifestName = AssetBundlePaths.GetPlatformFolderForAssetBundles();

			// Unloading first clears a held manifest bundle and any recorded failure; otherwise
			// LoadAssetBundleInternal would return early and no new download would start.
			UnloadAssetBundle(manifestName);
			// The manifest is downloaded with crc 0, so its CRC is not checked.
			manager.LoadAssetBundleInternal(manifestName, 0);

			var operation = new AssetBundleManifestDownloadOperation(
				manifestName,
				() => {
					string error;
					// The returned bundle converts to true through UnityEngine.Object's bool
					// conversion once it is loaded, and to false while missing or failed.
					return GetLoadedAssetBundle(manifestName, out error);
				},
				() => manager.m_DownloadingErrors.ContainsKey(manifestName),
				manifest => {
					manager.m_AssetBundleManifest = manifest;
				});
			manager.m_InProgressOperations.Add(operation);
			return operation;
		}

		/// <summary>
		/// バンドルを（まだなら）ダウンロードし、その中の assetName を type として読み込む。
		/// crc が 0 でなければダウンロードしたバンドルの CRC を確かめる。
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, uint crc, Type type) {
			var manager = Instance;
			// Starts the download, or does nothing if the bundle is already held or downloading,
			// before the operation is listed.
			manager.LoadAssetBundleInternal(assetBundleName, crc);

			var operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, crc, type);
			manager.m_InProgressOperations.Add(operation);
			return operation;
		}

		/// <summary>
		/// バンドルをまとめて読み込み、それぞれのアセット（読めなかったものは null）を名前の順で渡す。
		/// unloadAssetBundle なら読み込んだ後バンドルを解放する（アセットは残る）。
		/// </summary>
		public void LoadAssetsAsync(string[] assetBundleNames, Action<UnityEngine.Object[]> onLoaded, bool unloadAssetBundle) {
			StartCoroutine(LoadAssetsAsyncInternal(assetBundleNames, onLoaded, unloadAssetBundle));
		}

		private IEnumerator LoadAssetsAsyncInternal(string[] assetBundleNames, Action<UnityEngine.Object[]> onLoaded, bool unloadAssetBundle) {
			// Every operation is created before any is awaited, so the downloads run at the same
			// time and the waits below end when the slowest one finishes.
			var operations = assetBundleNames
				.Select(name => LoadAssetAsync(name, GetAssetName(name), 0, GetAssetType(name)))
				.ToList();
			foreach (var operation in operations) {
				yield return operation;
			}

			// Each asset keeps the position of its name; for example, names [a, b] with b failing
			// give [assetA, null].
			var assets = operations.Select(operation => operation.GetAsset()).ToArray();
			if (unloadAssetBundle) {
				// Bundles are unloaded only after GetAsset has taken the assets, so the callback
				// still receives them.
				foreach (var name in assetBundleNames) {
					UnloadAssetBundle(name);
				}
			}
			onLoaded(assets);
		}

		public static bool IsDownloading(string assetBundleName) {
			// True only until the frame in which Update sees the WWW finished and removes it.
			return Instance.m_DownloadingWWWs.ContainsKey(assetBundleName);
		}

		/// <summary>
		/// ダウンロード済みのバンドル。ダウンロードに失敗していれば null で error にその理由が入る。
		/// </summary>
		public static UnityEngine.AssetBundle GetLoadedAssetBundle(string assetBundleName, out string error) {
			var manager = Instance;
			// A recorded failure wins over any held bundle; when there is none, TryGetValue leaves
			// error null.
			if (manager.m_DownloadingErrors.TryGetValue(assetBundleName, out error)) {
				return null;
			}
			UnityEngine.AssetBundle bundle;
			manager.m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
			return bundle;
		}

		/// <summary>
		/// バンドルを解放する（読み込んだアセットは残る）。失敗の記録も消すので、次はダウンロードし直す。
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName) {
			var manager = Instance;
			UnityEngine.AssetBundle bundle;
			if (manager.m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) {
				bundle.Unload(false);
				manager.m_LoadedAssetBundles.Remove(assetBundleName);
			}
			manager.m_DownloadingErrors.Remove(assetBundleName);
		}

		/// <summary>
		/// タイトルに戻る時に、持っているバンドル、ダウンロード中のもの、マニフェストをすべて捨てる。
		/// </summary>
		public static void ResetAssetBundleLoader() {
			var manager = Instance;
			foreach (var bundle in manager.m_LoadedAssetBundles.Values) {
				bundle.Unload(false);
			}
			foreach (var www in manager.m_DownloadingWWWs.Values) {
				www.Dispose();
			}
			manager.m_LoadedAssetBundles.Clear();
			manager.m_DownloadingWWWs.Clear();
			manager.m_DownloadingCrcs.Clear();
			manager.m_DownloadingErrors.Clear();
			manager.m_InProgressOperations.Clear();
			manager.m_AssetBundleManifest = null;
		}

		/// <summary>
		/// バンドルの中のアセットの名前（バンドル名の最後の部分）
		/// </summary>
		public static string GetAssetName(string assetBundleName) {
			// For example, gameobject/char_chip/c_001 has its last '/' at index 20 and gives
			// c_001; a name with no '/' gives index -1 + 1 = 0 and is returned whole.
			return assetBundleName.Substring(assetBundleName.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// バンドルの中のアセットの型。texture2d/ の下はテクスチャ、gameobject/ の下はプレハブ。
		/// </summary>
		public static Type GetAssetType(string assetBundleName) {
			// The prefix match is case-sensitive; texture2d/... gives Texture2D, gameobject/...
			// gives GameObject, and anything else falls back to UnityEngine.Object.
			if (assetBundleName.StartsWith("texture2d/")) {
				return typeof(Texture2D);
			}
			if (assetBundleName.StartsWith("gameobject/")) {
				return typeof(GameObject);
			}
			return typeof(UnityEngine.Object);
		}

		/// <summary>
		/// 読み込み済みでもダウンロード中でもなければダウンロードを始める。
		/// </summary>
		internal void LoadAssetBundleInternal(string assetBundleName, uint crc) {
			if (m_LoadedAssetBundles.ContainsKey(assetBundleName) || m_DownloadingWWWs.ContainsKey(assetBundleName)) {
				return;
			}
			// The manifest bundle itself is exempt from the warning, and other bundles still
			// download without the manifest.
			if (m_AssetBundleManifest == null && assetBundleName != AssetBundlePaths.GetPlatformFolderForAssetBundles()) {
				Debug.unityLogger.LogWarning("AssetBundleManager", "manifest is not downloaded yet: " + assetBundleName);
			}
			// Clearing an old failure lets a retry start; the stored crc is used when this
			// download finishes.
			m_DownloadingErrors.Remove(assetBundleName);
			m_DownloadingCrcs[assetBundleName] = crc;
			m_DownloadingWWWs.Add(assetBundleName, new WWW(BaseDownloadingURL + assetBundleName));
		}

		/// <summary>
		/// Finishes downloads before advancing operations, so an operation sees a bundle in the
		/// same frame its download completes.
		/// </summary>
		void Update() {
			// ToList copies the finished entries first, because the dictionary is modified inside
			// the loop.
			foreach (var pair in m_DownloadingWWWs.Where(pair => pair.Value.isDone).ToList()) {
				string assetBundleName = pair.Key;
				WWW www = pair.Value;
				m_DownloadingWWWs.Remove(assetBundleName);

				if (!string.IsNullOrEmpty(www.error)) {
					m_DownloadingErrors[assetBundleName] = string.Format("Failed downloading bundle {0} from {1}: {2}", assetBundleName, www.url, www.error);
				} else {
					// The crc recorded at start is checked here; bad data or a mismatch makes
					// LoadFromMemory return null, which is stored as an error.
					var bundle = UnityEngine.AssetBundle.LoadFromMemory(www.bytes, m_DownloadingCrcs[assetBundleName]);
					if (bundle == null) {
						m_DownloadingErrors[assetBundleName] = string.Format("{0} is not a valid asset bundle.", assetBundleName);
					} else {
						bundle.name = assetBundleName;
						m_LoadedAssetBundles[assetBundleName] = bundle;
					}
				}
				// Runs on every finished path, so neither the crc entry nor the WWW is left
				// behind.
				m_DownloadingCrcs.Remove(assetBundleName);
				www.Dispose();
			}

			// Update が false を返したものは終わり
			for (int i = 0; i < m_InProgressOperations.Count;) {
				// i advances only when the operation stays, because RemoveAt shifts the next
				// operation into slot i.
				if (!m_InProgressOperations[i].Update()) {
					m_InProgressOperations.RemoveAt(i);
				} else {
					i++;
				}
			}
		}
	}
}
