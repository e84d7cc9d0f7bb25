// Stand-in of Unity's WWW and UnityEngine.Networking.UnityWebRequest: real HTTP through
// HttpClient on a background task; the game polls isDone from the frame loop. An answer with a
// 4xx/5xx status sets error; responseHeaders holds the "STATUS" line and the answer's headers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Sends each request on a background task and gathers its status, status line, headers, body
    /// and an error string into one Result; WWW reads it once its task has completed, and
    /// UnityWebRequest reads it once the continuation has stored it.
    /// </summary>
    static class Http
    {
        internal static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true })
        {
            Timeout = TimeSpan.FromSeconds(100)
        };

        internal class Result
        {
            public int status;
            public string statusLine;
            public string error;
            public byte[] body = new byte[0];
            public Dictionary<string, string> headers = new Dictionary<string, string>();
        }

        internal static async Task<Result> Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var result = new Result();
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    result.status = (int)response.StatusCode;
                    result.statusLine = "HTTP/" + response.Version.ToString(2) + " " + result.status + " " + response.ReasonPhrase;
                    result.headers["STATUS"] = result.statusLine;
                    // Repeated headers fold into one entry, as WWW does.
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                    {
                        result.headers[h.Key] = string.Join(", ", h.Value);
                    }
                    result.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (result.status >= 400) result.error = result.status + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                result.error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            return result;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<Http.Result> _task;
        readonly string _url;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _url = url;
            _task = Http.Send(url, postData, headers);
        }

        Http.Result result { get { return _task.IsCompleted ? _task.Result : null; } }

        public string url { get { return _url; } }
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return result == null ? null : result.error; } }
        public byte[] bytes { get { return result == null ? new byte[0] : result.body; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>The downloaded image: a blank texture (the stand-in decodes no image).</summary>
        public Texture2D texture { get { return isDone && error == null ? new Texture2D { name = _url } : null; } }

        public Dictionary<string, string> responseHeaders
        {
            get { return result == null ? new Dictionary<string, string>() : result.headers; }
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where disposing a WWW aborts an unfinished download and
        /// frees it.
        /// </summary>
        public void Dispose() { }

        /// <summary>Escapes as Unity does: '+' for a space, upper-case hex digits.</summary>
        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        readonly string _url;
        Http.Result _result;

        UnityWebRequest(string url) { _url = url; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get { return _result != null; } }
        public bool isHttpError { get { return _result != null && _result.status >= 400; } }
        public bool isNetworkError { get { return _result != null && _result.status == 0; } }
        public string error { get { return _result == null ? null : _result.error; } }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Http.Send(_url, null, null).ContinueWith(t =>
            {
                downloadHandler.data = t.Result.body;
                _result = t.Result;
                op.done = true;
            });
            return op;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose aborts a running request and releases its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }
}
