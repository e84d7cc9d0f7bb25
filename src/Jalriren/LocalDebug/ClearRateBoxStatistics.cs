/*
 * A debug button that asks for confirmation and, only on yes, clears RateBoxManager's statistics
 * and logs that it did so.
 */
using Jalriren.SceneController;
using Scenes.Shared;
using UnityEngine;

namespace Jalriren.LocalDebug {
	public class ClearRateBoxStatistics : MonoBehaviour {
		
		public void ClearStatistics()
		{
			WindowManager.OpenWithModal(
				YesNoWindow.Build("注意", "RateBoxの統計情報を削除し、\nレビュー依頼が表示されるようにします。\nよろしいですか？",
					() =>
					{
						Scenes.Shared.RateBoxManager.Instance.ClearStatistics();
						Debug.Log("RateBox Statistics Cleared.");
					}
				),
				true
			);
		}
	}
}
