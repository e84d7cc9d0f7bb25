/*
 * A debug button that first shows a yes/no confirmation and, only on yes, instantiates the
 * clearing-progress window prefab and opens it modally.
 */
using Jalriren.SceneController;
using UnityEngine;

namespace Jalriren.LocalDebug{
	public class CacheClear : MonoBehaviour {
		
		[SerializeField]
		private GameObject _nowCacheClearingWindowPrefab;
		
		public void ClearCache()
		{
        YesNoWindow w = YesNoWindow.Build("キャッシュクリア", "追加ダウンロードしたキャッシュデータを全消去します。\nよろしいですか？\n\n※消去中は画面が止まった状態になります。また、5分以上時間がかかる場合があります。",
            () =>
            {
                // The prefab set in the inspector must carry a NowCacheClearingWindow component
                // for GetComponent to return one.
                NowCacheClearingWindow nw = (Instantiate(_nowCacheClearingWindowPrefab)).GetComponent<NowCacheClearingWindow>();
                WindowManager.OpenWithModal(nw, true);
            });
                WindowManager.OpenWithModal(w, true);

        }
    }
}
