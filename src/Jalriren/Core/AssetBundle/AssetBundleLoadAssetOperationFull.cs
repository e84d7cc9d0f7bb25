/*
 * Loads one named asset of a given type from a bundle in two phases, driven by the manager's
 * per-frame Update. First it waits until the bundle is loaded or has failed. Then it starts
 * LoadAssetAsync and leaves the manager's list, after which IsDone and GetAsset read the request
 * directly. A download failure is copied in as this operation's error.
 */
using System;

using UnityEngine;

namespace Jalriren.Core.AssetBundle {
	/// <summary>
	/// ダウンロード済みのアセットバンドルから 1 つのアセットを読み込む。バンドルのダウンロードが
	/// 失敗した時はエラーで終わり、アセットは null。
	/// </summary>
	public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation {
		protected string m_AssetBundleName;
		protected string m_AssetName;
		protected uint m_Crc;
		protected Type m_Type;
		protected AssetBundleRequest m_Request = null;

		public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, uint crc, Type type) {
			m_AssetBundleName = bundleName;
			m_AssetName = assetName;
			m_Crc = crc;
			m_Type = type;
		}

		public override T GetAsset<T>() {
			return GetAsset() as T;
		}

		public override UnityEngine.Object GetAsset() {
			if (m_Request != null && m_Request.isDone) {
				return m_Request.asset;
			}
			return null;
		}

		public override bool Update() {
			// Returning false drops this operation from the manager's list; once the request
			// exists, Unity finishes it without further calls.
			if (m_Request != null || IsError()) {
				return false;
			}

			string error;
			UnityEngine.AssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out error);
			if (bundle != null) {
				m_Request = bundle.LoadAssetAsync(m_AssetName, m_Type);
				return false;
			}
			if (error != null) {
				SetErrorStr(error);
				return false;
			}
			// 待っている間にバンドルが解放されたらダウンロードし直す
			AssetBundleManager.Instance.LoadAssetBundleInternal(m_AssetBundleName, m_Crc);
			// Returning true keeps the operation listed so it checks again next frame; during an
			// ordinary download, LoadAssetBundleInternal above returns early because the WWW is
			// already registered.
			return true;
		}

		public override bool IsDone() {
			// An error counts as done so waiting code stops, and GetAsset then returns null
			// because no request was started.
			if (IsError()) {
				return true;
			}
			return m_Request != null && m_Request.isDone;
		}

		public override bool IsError() {
			return !string.IsNullOrEmpty(m_DownloadingError);
		}
	}
}
