using System.Collections;

namespace Jalriren.Core.AssetBundle {
	/// <summary>
	/// アセットバンドルの非同期処理。AssetBundleManager が毎フレーム Update を呼び、
	/// コルーチンで yield すると終わるまで待てる。
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator {
		public object Current {
			get { return null; }
		}

		public virtual bool MoveNext() {
			return !IsDone();
		}

		public void Reset() {
		}

		/// <summary>
		/// 続ける時 true。false を返すと AssetBundleManager は以後呼ばない。
		/// </summary>
		public abstract bool Update();

		public abstract bool IsDone();
	}
}
