/*
 * Loads the AssetBundleManifest asset once the manifest bundle becomes available. Each Update
 * polls until the asset request finishes or the error check reports a failure. When the request
 * finishes, the manifest goes to the completion callback.
 */
using System; 

using UnityEngine;
using UnityEngine.Networking;

namespace Jalriren.Core.AssetBundle {
	/// <summary>
	/// マニフェストのダウンロード
	/// </summary>
	public class AssetBundleManifestDownloadOperation : AssetBundleDownloadOperation {
		private Func<UnityEngine.AssetBundle>          m_GetManifestAssetBundleFunc;
		private Action<AssetBundleManifest>            m_OnManifestLoadComplete;
		public  AssetBundleRequest                     m_Request = null;

		public AssetBundleManifestDownloadOperation(
			string assetBundleName, 
			Func<UnityEngine.AssetBundle> GetManifestAssetBundleFunc, 
			Func<bool> IsErrorFunc,
			Action<AssetBundleManifest> OnManifestLoadComplete
			) : base ( assetBundleName, null, IsErrorFunc ) {
			m_GetManifestAssetBundleFunc     = GetManifestAssetBundleFunc;
			m_OnManifestLoadComplete         = OnManifestLoadComplete;
			m_IsErrorFunc                    = IsErrorFunc;
		}

		public override bool Update() {
			base.Update();

			// The bundle getter may return null while the bundle is still arriving. The asset
			// request is started only once, on the first Update that sees a bundle.
			if ( m_Request == null && m_GetManifestAssetBundleFunc.Invoke() != null ) {
				m_Request = m_GetManifestAssetBundleFunc.Invoke().LoadAssetAsync("AssetBundleManifest");
			}

			if ( this.IsDone() ) {
				// Returning false ends the polling. The callback receives null if the loaded asset
				// is not an AssetBundleManifest, because of the as cast.
				m_OnManifestLoadComplete( m_Request.asset as AssetBundleManifest );
				return false;
			}
			else if ( this.IsError() ) {
				return false;
			}
			return true;
		}

		public override bool IsDone() {
			// While no request has been started, the operation counts as not done, so only the
			// error check can end it early.
			return m_Request != null && m_Request.isDone;
		}
	}
}
