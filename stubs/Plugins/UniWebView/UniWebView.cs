// Stand-in of the UniWebView 2 plug-in (global namespace): a web view component, its insets,
// show/hide transitions and load events, and UniWebViewHelper. There is no screen to draw a page
// on: Load fetches the page over HTTP in the background and OnLoadComplete reports on a later
// frame whether it loaded; Show and Hide only change whether the view is showing. The back key,
// while it shows, asks OnWebViewShouldClose and the view goes away if that answers true.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public static class UniWebViewHelper
{
    public static int screenHeight { get { return Screen.height; } }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

    public event LoadCompleteDelegate OnLoadComplete;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    Task<string> _loading;
    bool _showing;

    public UniWebViewEdgeInsets insets { get; set; } = new UniWebViewEdgeInsets(0, 0, 0, 0);

    public void Load(string url)
    {
        _loading = Fetch(url);
    }

    static async Task<string> Fetch(string url)
    {
        try
        {
            using (var response = await _http.GetAsync(url).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode ? null : "HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    void Update()
    {
        if (_showing && Input.GetKeyDown(KeyCode.Escape))
        {
            bool close = OnWebViewShouldClose == null || OnWebViewShouldClose(this);
            if (close)
            {
                _showing = false;
                Destroy(this);
                return;
            }
        }
        if (_loading == null || !_loading.IsCompleted) return;
        string error = _loading.Result;
        _loading = null;
        if (OnLoadComplete != null) OnLoadComplete(this, error == null, error);
    }

    public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction = null)
    {
        _showing = true;
        if (finishAction != null) finishAction();
    }

    public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction = null)
    {
        _showing = false;
        if (finishAction != null) finishAction();
    }
}
