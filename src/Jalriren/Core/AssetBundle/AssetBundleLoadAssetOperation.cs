/*
 * Abstract base for asset-load operations: subclasses return the loaded asset, and error text can
 * be stored, though IsError reports false unless a subclass overrides it.
 */
using UnityEngine;

namespace Jalriren.Core.AssetBundle {
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
		protected string m_DownloadingError;

		public abstract T GetAsset<T>() where T : Object;
		public abstract Object GetAsset();

		protected AssetBundleLoadAssetOperation () {
		}

		public void SetErrorStr(string error) {
			this.m_DownloadingError = error;
		}

		public virtual bool IsError() {
			return false;
		}
	}
}
