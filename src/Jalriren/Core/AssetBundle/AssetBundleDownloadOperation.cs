/*
 * Waits for a bundle download using two supplied checks. MoveNext and Update both return true only
 * while neither check passes, so coroutine iteration and the manager's per-frame loop stop on the
 * same frame. A null check counts as false.
 */
using System;

namespace Jalriren.Core.AssetBundle {
	/// <summary>
	/// アセットバンドルのダウンロード。終わったか、失敗したかは渡された関数で確かめる。
	/// 失敗しても待ちは終わる。
	/// </summary>
	public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation {
		protected Func<bool> m_IsDoneFunc;
		protected Func<bool> m_IsErrorFunc;

		public string assetBundleName { get; private set; }

		protected AssetBundleDownloadOperation(string assetBundleName, Func<bool> IsDoneFunc, Func<bool> IsErrorFunc) {
			this.assetBundleName = assetBundleName;
			m_IsDoneFunc = IsDoneFunc;
			m_IsErrorFunc = IsErrorFunc;
		}

		public override bool MoveNext() {
			return !IsDone() && !IsError();
		}

		public override bool Update() {
			return !IsDone() && !IsError();
		}

		public override bool IsDone() {
			return m_IsDoneFunc != null && m_IsDoneFunc();
		}

		public bool IsError() {
			return m_IsErrorFunc != null && m_IsErrorFunc();
		}
	}
}
