/*
 * Shows an external page in a UniWebView under a header bar, with the app's "communicating" modal
 * shown while it loads. Show sets the header text and loads the URL through a lazily created view,
 * which also gets a top inset. When OnLoadComplete fires it hides the modal and, on success, shows
 * the header and the page. Hide hides both, clears the modal if loading never finished, and
 * destroys the web view component, so the next Show builds a fresh one. Pausing the app calls Hide
 * when a view exists.
 */
using Jalriren.Core;

using UnityEngine;
using UnityEngine.UI;

namespace Shared
{
    public class WebViewManager : MonoBehaviour
    {
        private UniWebView _webView;
        /// <summary>
        /// The first access creates the view and then applies the insets. SetInsetsClicked reads
        /// _webView directly, so it has to run after the assignment.
        /// </summary>
        private UniWebView webView
        {
            get
            {
                if (_webView == null)
                {
                    _webView = CreateWebView();
                    SetInsetsClicked();
                }
                return _webView;
            }
        }

        /// <summary>
        /// This flag is false from Show until OnLoadComplete fires, and Hide uses it to tell
        /// whether the modal is still up.
        /// </summary>
        private bool _webViewReady = false;

        public bool fade { get; set; }

        public int transitionEdge { get; set; }

        #region HeaderObject
        private GameObject _headerGO = null;
        private GameObject headerGO
        {
            get
            {
                return _headerGO ?? (_headerGO = this.FindDeep("Header"));
            }
        }

        private Text _headerText = null;
        private Text headerText
        {
            get
            {
                return _headerText ?? (_headerText = headerGO.FindDeep("HeaderText", false).GetComponent<Text>());
            }
        }
        #endregion

        #region unity callbacks

        void Start()
        {
            // The header starts hidden and appears again only after a successful load or through
            // Load.
            headerGO.SetActive(false);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Display、もし_webViewが存在しなければ生成する
        /// </summary>
        /// <param name="url"></param>
        /// <param name="headerText"></param>
        public void Show(string url, string headerText = "")
        {
            //	画面に表示しているキャラ名を表示
            this.headerText.text = headerText;
            //	WebViewを開く
            _webViewReady = false;
            // Loading through the property creates the view and its insets on the first Show.
            webView.Load(url);
            //	通信中ﾒｯｾｰｼﾞ
            App.sceneLoader.ShowHTTPConnectionModal(" 通信中");
        }

        /// <summary>
        /// 外部ページを閉じる.
        /// </summary>
        public void Hide()
        {
            webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
            headerGO.SetActive(false);
            //通信ウィンドウ非表示（読み込み中のみ）
            if (!_webViewReady)
            {
                // The modal is hidden here only while loading, because OnLoadComplete has already
                // hidden it otherwise.
                App.sceneLoader.HideHTTPConnectionModal();
            }
            // This destroys only the UniWebView component. The "WebView" GameObject stays, and
            // CreateWebView finds it again by name.
            Dispose();
        }

        private void Load(string url)
        {
            headerGO.SetActive(true);
            webView.Load(url);
        }

        public void SetInsetsClicked()
        {
            int screenHeight = UniWebViewHelper.screenHeight;
            Debug.Log("screenHeight:" + (int)screenHeight);

            // The top inset scales 80 pixels per 640 of screen height; for example, a screen
            // height of 1280 gives an inset of 160.
            int newInsetTop = (int)(80f * screenHeight / 640f);//80/640はTop部分のピクセルに相当いています。
            int newInsetLeft = 0;
            int newInsetBottom = 0;
            int newInsetRight = 0;
            _webView.insets = new UniWebViewEdgeInsets(newInsetTop, newInsetLeft, newInsetBottom, newInsetRight);
        }
        #endregion

        #region private methods
        /// <summary>
        /// WebView作成.
        /// </summary>
        private UniWebView CreateWebView()
        {			
			// Reuses any existing GameObject named "WebView", so each new view adds another
			// component to that object.
			var go = (GameObject.Find ("WebView") ?? new GameObject("WebView"));
			go.transform.SetParent(transform, false);
			var webView = go.AddComponent<UniWebView>();
			// This runs on both success and failure. The modal is hidden either way, but the
			// header and page are shown only on success.
			webView.OnLoadComplete += (view, success, errorMessage) =>
			{
				_webViewReady = true;
				//通信ウィンドウ非表示
				App.sceneLoader.HideHTTPConnectionModal();
	            if (success) {
	                headerGO.SetActive(true);
					//WebViewの読み込みが終わったらWebVIewを表示
	                _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
	            } else {
	                Debug.unityLogger.LogError("Error", "Loading failed: " + errorMessage);
	            }
			};
			// Returning false stops UniWebView from closing itself, so the view is only hidden and
			// _webView stays set.
			webView.OnWebViewShouldClose += view => {
				webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
				headerGO.SetActive(false);
	            return false;
			};
            return webView;
        }

        /// <summary>
        /// アプリの状態さ
        /// </summary>
        /// <param name="status"></param>
        private void OnApplicationPause(bool status)
        {
            // Acts only when the app pauses (status true) and a view currently exists.
            if (status && _webView != null)
            {
               Hide();
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        private void Dispose()
        {
            // Returns early when no view exists, so repeated calls do nothing.
            if (_webView == null)
            {
                return;
            }

            Destroy(_webView);
            _webView = null;
        }
        #endregion
    }
}
