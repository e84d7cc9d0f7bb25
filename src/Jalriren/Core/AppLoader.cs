/*
 * Sends JSON requests to the game server and turns each reply into a callback or an on-screen
 * dialog. PostJSON and GetJSON first run the login-bonus reset check. If no reset has passed, they
 * start a coroutine on App.Instance that builds the request with the stored cookie header, may
 * show the connection modal, and polls the request each frame until it finishes or times out. On
 * timeout a retry/give-up dialog replaces the result. Otherwise ParseCookie keeps the server's
 * cookie for the next request, and BuildResponse decodes the body, decrypting and unzipping it
 * when needed, and dispatches on the head status.
 */
using UnityEngine;
using System;
using Jalriren.SceneController;
using System.Collections.Generic;
using LitJson;
using System.Text;
using Jalriren.Util;
using UniLinq;
using Jalriren.VO;

namespace Jalriren.Core
{
    /// <summary>
    /// Single shared instance, so every request shares the cookie dictionary, client_id,
    /// force_modal_stop and prevTime below.
    /// </summary>
    public class AppLoader
    {
        /// <summary>
        /// These are the values BuildResponse reads from response.head.status. 0 goes to the
        /// success callback; 1, 2, 3 and 101 go to the error callback or a message dialog; 102
        /// opens a return-to-title dialog; any other value gets an unknown-status dialog.
        /// </summary>
        public const int STATUS_SUCCESS = 0; // 正常終了
        public const int STATUS_PLAYER_ERROR = 1; // プレイヤーエラー
        public const int STATUS_PLAYER_NOT_FOUND = 2; // プレイヤーが見つからない
        public const int STATUS_IN_EXPEDITION = 3; // 冒険中
        public const int STATUS_INVALID_CLIENT_ID = 101; // デバイスID 不一致
        public const int STATUS_UNDER_MAINTENANCE = 102; // アップデート中

        /// <summary>
        /// Compared with the difference of two Utils.GetTimer() readings in both request
        /// coroutines, so its unit is whatever that timer returns.
        /// </summary>
        private const int _timeout = 60000; // タイムアウト時間

        /// <summary>
        /// Receives only the decoded response body, already decrypted and unzipped when the server
        /// sent it in encrypted form.
        /// </summary>
        public delegate void Callback(JsonData json);

        /// <summary>
        /// Receives the raw request object. It is called after the generic dialog for transport
        /// errors other than 401, and instead of the message dialog for statuses 1, 2, 3 and 101.
        /// </summary>
        public delegate void ErrorCallback(WWW www);

        private static AppLoader _instance;

        /// <summary>
        /// Added as client_id to every POST body; GET requests built below never carry it.
        /// </summary>
        public string client_id;

        /// <summary>
        /// When true, neither coroutine shows or hides the connection modal, whatever isShowModal
        /// says.
        /// </summary>
        public bool force_modal_stop;

        /// <summary>
        /// Text passed to the connection modal on every request.
        /// </summary>
        private string _message = "通信中";
        /// <summary>
        /// Holds at most one entry, keyed "Cookie". ParseCookie fills it from the latest response,
        /// and AddHeader copies it into every later request header.
        /// </summary>
        private Dictionary<string, string> _headerCookies = new Dictionary<string, string>();
        /// <summary>
        /// Backing field for unCheckScenes, built on first read.
        /// </summary>
        private List<string> _unCheckScenes;
        /// <summary>
        /// ログインボーナスのアップデートの為に最後に確認した時刻
        /// </summary>
        private DateTime prevTime = App.Now;

        /// <summary>
        /// Private, so Instance is the only way to obtain an AppLoader.
        /// </summary>
        private AppLoader()
        {
        }

        public static AppLoader Instance
        {
            get
            {
                // Created on first access and then reused for the life of the app.
                if (_instance == null)
                {
                    _instance = new AppLoader();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Logs the request, then runs CheckOverUpdateHour. If that finds a passed reset, it has
        /// already opened the return-to-title dialog and the request is dropped, so neither
        /// callback ever runs. Otherwise the work runs as a coroutine on App.Instance, so this
        /// returns before any response arrives. A non-null host replaces ServerConfig's apiHost.
        /// </summary>
        public void PostJSON(string url, JsonData msg = null, Callback callback = null, ErrorCallback errorCallback = null, bool retry = false, string host = null, bool isShowModal = true, bool isShowImage = true, bool showTips=false) //host引数はサーバ移行までの暫定処置
        {
            var stream = string.Format("url: {0}\ntype: POST", url);
            if (msg != null)
                stream += "\ndata: " + JsonHelper.FormatJson(msg.ToJson());
            Debug.unityLogger.Log(stream);

            //ログインボーナスのアップデートの為に時刻を確認
            if (CheckOverUpdateHour())
            {
                return;
            }
            App.Instance.StartCoroutine(_PostJSON(url, msg, callback, errorCallback, retry, host, isShowModal, isShowImage, showTips));
        }

        /// <summary>
        /// Mutates msg in place, creating it if null, by adding client_id, authenticity_token and,
        /// on first send, t. The timeout retry passes this same object back with retry true, so the
        /// original t is resent.
        /// </summary>
        private System.Collections.IEnumerator _PostJSON(string url, JsonData msg, Callback callback, ErrorCallback errorCallback, bool retry, string host, bool isShowModal = true, bool isShowImage = true, bool showTips = false) //host引数はサーバ移行までの暫定処置
        {
            var railsServer = ServerConfig.Instance.apiHost;
            if (host != null)
            {
                railsServer = host;
            }

            if (msg == null)
                msg = new JsonData();
            msg["client_id"] = client_id;
            msg["authenticity_token"] = ServerConfig.Instance.authenticityToken;

            //再接続の場合はタイムスタンプは更新しない
            if (!retry)
            {
                // t is the whole number of seconds from this fixed starting moment to the current
                // UTC time, cast to int.
                var startTime = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
                var currentTime = (int)(DateTime.UtcNow - startTime).TotalSeconds;
                msg["t"] = currentTime;
            }

            var jsonStr = JsonMapper.ToJson(msg);
            var postBytes = Encoding.Default.GetBytes(jsonStr);

            var header = AddHeader();

            // Supplying a body makes WWW send the request as a POST to host plus url.
            var www = new WWW(railsServer + url, postBytes, header);
            if (isShowModal && !force_modal_stop )
            {
                // Tips apply only when showTips is set; otherwise the modal is shown with no tip.
                var url1= App.core.tips.downloadImagePath;
                //画像Tips用CommonページからロードしたTipsの場合
                if (showTips)
                {
                    // An image tip is used only when a download image path is set and that asset
                    // is already in SceneLoader's loaded-asset map; otherwise a tip is taken from
                    // Pick().
                    if (url1 != string.Empty && SceneLoader.Instance.assetBundleNameToAssetMap.Keys.Contains(App.core.tips.downloadImagePath))
                    {
                        var tipsVO = App.core.tips.GetImageTipsVO();
                        SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, tipsVO);
                    }
                    else
                    {
                        var tipsVO = App.core.tips.Pick();
                        Debug.Log(tipsVO);
                        SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, tipsVO);
                    }
                }
                else
                {
                    SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, null);
                }
            }

            // Polled once per frame. If the request finishes within _timeout, the loop ends and
            // the response is handled below.
            var requestTime = Utils.GetTimer();

            while (!www.isDone)
            {
                int currentTime = Utils.GetTimer();
                if ((currentTime - requestTime) < _timeout)
                {
                    yield return null;
                }
                else
                {
                    // On timeout the request is abandoned. Retry calls PostJSON again, so the
                    // reset check runs again and the modal uses its defaults with showTips off.
                    // Give up loads the player's garden. Neither path reaches ParseCookie or
                    // BuildResponse, so no callback runs for this attempt.
                    WindowManager.OpenWithModal(
                    YesNoWindow.Build(
                        "タイムアウト",
                        "サーバーからの応答がありません\nタイムアウトが発生しました",
                        () => PostJSON(url, msg, callback, errorCallback, retry: true, host: host, showTips: false),
                        // 放置ならgarden移行させる
                        () => GardenSceneController.LoadMyGarden(),
                        "リトライ",
                        "諦める"
                        ), isTouchableAfterModalClose: true);
                    Utils.LogWarning("PostJSON Timeout url:" + www.url);
                    if (isShowModal && !force_modal_stop)
                    {
                        SceneLoader.Instance.HideHTTPConnectionModal();
                    }
                    yield break;
                }
            }

            // Hidden before BuildResponse runs, so the modal is already gone when callbacks or
            // result dialogs open.
            if (isShowModal && !force_modal_stop)
            {
                SceneLoader.Instance.HideHTTPConnectionModal();
            }

            // The cookie is stored before BuildResponse, so a callback that sends the next request
            // already carries it.
            ParseCookie(www);
            BuildResponse(www, callback, errorCallback);
        }

        /// <summary>
        /// Same gate as PostJSON: a passed reset drops the request. The params become the URL query
        /// string, and nothing else is added to the request.
        /// </summary>
        public void GetJSON(string url, Dictionary<string, string> param, Callback callback = null, ErrorCallback errorCallback = null, string host = null, bool isShowModal = true, bool isShowImage = true, bool showTips = false) //host引数はサーバ移行までの暫定処置
        {
            var stream = string.Format("url: {0}{1}\ntype: GET", url, ParamsToString(param));
            Debug.unityLogger.Log(stream);

            //ログインボーナスのアップデートの為に時刻を確認
            if (CheckOverUpdateHour())
            {
                return;
            }
            App.Instance.StartCoroutine(GetJsonWithIterator(url, param, callback, errorCallback, host, isShowModal, isShowImage, showTips));
        }


        /// <summary>
        /// Public, so a caller can run or yield on it directly; in that case CheckOverUpdateHour is
        /// not run.
        /// </summary>
        public System.Collections.IEnumerator GetJsonWithIterator(string url, Dictionary<string, string> param, Callback callback, ErrorCallback errorCallback = null, string host = null, bool isShowModal = true, bool isShowImage = true, bool showTips=false) //host引数はサーバ移行までの暫定処置
        {
            var railsServer = ServerConfig.Instance.apiHost;
            if (host != null)
            {
                railsServer = host;
            }

            var urlStr = railsServer + url + ParamsToString(param);
            Debug.unityLogger.Log(urlStr);
            var header = AddHeader();

            // A null body makes WWW send a GET.
            var www = new WWW(urlStr, null, header);
            if (isShowModal && !force_modal_stop)
            {
                var url1 = App.core.tips.downloadImagePath;
                //画像Tips用CommonページからロードしたTipsの場合
                if (showTips)
                {
                    if (url1 != string.Empty && SceneLoader.Instance.assetBundleNameToAssetMap.Keys.Contains(url1))
                    {
                        var tipsVO = App.core.tips.GetImageTipsVO();
                        SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, tipsVO);
                    }
                    else
                    {
                        SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, App.core.tips.Pick());
                    }
                }
                else
                {
                    SceneLoader.Instance.ShowHTTPConnectionModal(_message, isShowImage, null);
                }
            }

            var requestTime = Utils.GetTimer();
            while (!www.isDone)
            {
                int currentTime = Utils.GetTimer();
                if ((currentTime - requestTime) < _timeout)
                {
                    yield return null;
                }
                else
                {
                    // Retry calls GetJSON with the same url and params and forces the modal on
                    // with showTips off; give up loads the garden. No callback runs for this
                    // attempt.
                    WindowManager.OpenWithModal(
                    YesNoWindow.Build(
                        "タイムアウト",
                        "サーバーからの応答がありません\nタイムアウトが発生しました",
                        () => GetJSON(url, param, callback, errorCallback, host, isShowModal : true,isShowImage:true,showTips:false),
                        // 放置ならgarden移行させる
                        () => GardenSceneController.LoadMyGarden(),
                        "リトライ",
                        "諦める"
                        ), isTouchableAfterModalClose: true);
                    Utils.LogWarning("GetJSON Timeout url:" + www.url);
                    if (isShowModal && !force_modal_stop)
                    {
                        SceneLoader.Instance.HideHTTPConnectionModal();
                    }
                    yield break;
                }
            }
            if (isShowModal && !force_modal_stop)
            {
                SceneLoader.Instance.HideHTTPConnectionModal();
            }


            // Same order as the POST path: the cookie is saved before callbacks run.
            ParseCookie(www);
            BuildResponse(www, callback, errorCallback);
        }

        /// <summary>
        /// Turns a finished request into exactly one outcome: a 401 return-to-title dialog, a
        /// generic error dialog plus errorCallback, a bad-data dialog, a title-return dialog on
        /// decrypt failure, or a dispatch on head.status.
        /// </summary>
        private void BuildResponse(WWW www, Callback callback, ErrorCallback errorCallback)
        {
            // Transport or HTTP error path: the request produced no usable body.
            if (!string.IsNullOrEmpty(www.error))
            {
                // Turns off raycasting on the shared canvas modal before any error dialog opens.
                Scenes.Shared.CanvasModal.Instance.raycast = false;
                Utils.LogError("Error occured: " + www.error);
                if (www.responseHeaders.ContainsKey("STATUS"))
                {
                    // A status line such as "HTTP/1.1 401 Unauthorized" splits into 3 parts, so
                    // parse[1] is "401".
                    string[] parse = www.responseHeaders["STATUS"].Split(' ');
                    if (parse.Length > 2)
                    {
                        string statusCode = parse[1];
                        switch (statusCode)
                        {
                            case "401":
                                TutorialPlayer.Instance.ForceStopTutorial();
                                // A 401 stops any tutorial and returns without the generic dialog
                                // and without calling errorCallback.
                                ConfirmWindow awindow = ConfirmWindow.Build("認証", "ログインが必要です。\nタイトル画面に戻ります", () => App.proxy.fayeProxy.ReturnToTitle(), "閉じる");
                                WindowManager.OpenWithModal(awindow, true);
                                return;
                            default:break;
                        }
                    }
                }
                // Every other error shows this dialog first, then calls errorCallback if one was
                // given.
                WindowManager.OpenWithModal(ConfirmWindow.Build("エラー", "通信エラーが発生しました。\n通信状況の良い所でお試し下さい。", null, "閉じる"), true);
                if (errorCallback != null)
                {
                    errorCallback(www);
                }
            }
            else
            {
                // Expects a reply shaped like {"response":{"head":{...},"body":...}}.
                JsonData _data = JsonMapper.ToObject(www.text);
                JsonData _response = _data["response"];
                JsonData _head = _response["head"];

                // A reply without body shows an error dialog and calls neither callback.
                if (!_response.Keys.Contains("body"))
                {
                    WindowManager.OpenWithModal(ConfirmWindow.Build("エラー", "受信データが正しくありません。", null, "閉じる"), true);
                    Utils.LogError("[AppLoader.buildResponse] not have body");
                    return;
                }

                JsonData _body = _response["body"];

                // An encrypted body is an object holding cdata and length. It is base64-decoded,
                // AES-decrypted, gunzipped, then parsed as JSON to replace _body.
                if (_body.IsObject && _body.Keys.Contains("cdata"))
                {
                    string _cdata = (string)_body["cdata"];
                    // length sizes the output buffer, and a single Read fills at most that many
                    // bytes of the unzipped data.
                    int _length = (int)_body["length"];
                    byte[] cByte = System.Convert.FromBase64String(_cdata);
                    // The key comes from assetsVersion. Decryption happens lazily while GZipStream
                    // reads, so a key mismatch surfaces inside the try below.
                    var stream = DecryptCBC(ServerConfig.Instance.assetsVersion, cByte);
                    System.IO.MemoryStream outStream = new System.IO.MemoryStream();
                    string ret;
                    using (var zipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        try
                        {
                            byte[] buf = new byte[_length];
                            var len = zipStream.Read(buf, 0, _length);
                            outStream.Write(buf, 0, len);
                            outStream.Flush();
                        }
                        catch (System.Security.Cryptography.CryptographicException)
                        {
                            Utils.LogError("CryptographicException. Return to title.");
                            TutorialPlayer.Instance.ForceStopTutorial();
                            WindowManager.OpenWithModal(ConfirmWindow.Build("情報", "サーバー情報が更新されています。\nタイトル画面に戻ります。", () => App.proxy.fayeProxy.ReturnToTitle(), "閉じる"), true);
                            return;
                        }
                        ret = Encoding.UTF8.GetString(outStream.ToArray());
                    }
                    // From here the decoded JSON stands in for the original body.
                    _body = JsonMapper.ToObject(ret);
                }


                // head.status is read from the unencrypted head even when the body was decrypted.
                int status = (int)_head["status"];
                switch (status)
                {
                    case STATUS_SUCCESS:
                        if (callback != null)
                            callback(_body);
                        break;

                    // These statuses go to errorCallback when given; without one, the server's
                    // head.message is shown in a dialog.
                    case STATUS_PLAYER_ERROR:
                    case STATUS_PLAYER_NOT_FOUND:
                    case STATUS_IN_EXPEDITION:
                    case STATUS_INVALID_CLIENT_ID:
                        if (errorCallback != null)
                            errorCallback(www);
                        else
                        {
                            string message = (string)_head["message"];
                            WindowManager.OpenWithModal(ConfirmWindow.Build("確認", message, null, "閉じる"), true);
                        }
                        break;

                    //アップデート中の処理
                    case STATUS_UNDER_MAINTENANCE:
                        {

                            string message = (string)_head["message"];
                            WindowManager.CloseAllWindow();
                            TutorialPlayer.Instance.ForceStopTutorial();
                            WindowManager.OpenWithModal(ConfirmWindow.Build("確認", message, () => App.proxy.fayeProxy.ReturnToTitle(), "閉じる"), true);
                            break;
                        }

                    // Any other status only shows a dialog and logs; no callback runs.
                    default:
                        WindowManager.OpenWithModal(ConfirmWindow.Build("エラー", "不明なステータスを受け取りました。", null, "閉じる"), true);
                        Utils.LogError("[AppLoader] : Unknown STATUS");
                        break;
                }
            }
            www.Dispose();
        }

        /// <summary>
        /// Builds a fresh header dictionary per request: the JSON content type plus the stored
        /// Cookie entry when one exists.
        /// </summary>
        private Dictionary<string, string> AddHeader()
        {
            var header = new Dictionary<string, string>()
            {
                {"Content-Type", "application/json; charaset=UTF-8"}
            };

            if (_headerCookies.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in _headerCookies)
                {
                    header.Add(pair.Key, pair.Value);
                }
            }

            return header;
        }

        /// <summary>
        /// Scans response headers case-insensitively for set-cookie. For example, "sid=abc; path=/"
        /// becomes the stored Cookie value "sid=abc".
        /// </summary>
        private void ParseCookie(WWW www)
        {
            foreach (KeyValuePair<string, string> pair in www.responseHeaders)
            {

                if (pair.Key.ToLower().Equals("set-cookie"))
                {
                    string cookie = string.Empty;
                    string delimiter = string.Empty;

                    string[] cookies = pair.Value.Split(new string[] { "; " }, StringSplitOptions.None);

                    foreach (string s in cookies)
                    {
                        // Drops only path= attributes; every other part, attributes included, is
                        // kept in the cookie string.
                        if (!s.StartsWith("path="))
                        {
                            cookie += delimiter + s;
                            delimiter = "; ";
                        }
                    }

                    if (cookie.Length > 0)
                    {
                        // Replaces any earlier cookie rather than merging with it.
                        _headerCookies["Cookie"] = cookie;
                    }
                    else
                    {
                        // A set-cookie that held only path parts clears the stored cookie, so the
                        // next request sends none.
                        _headerCookies.Clear();
                    }
                }

            }
        }

        /// <summary>
        /// Builds a query string in the dictionary's key order. For example, {a:"1", "ids[]":"2,3"}
        /// gives "?a=1&amp;ids[]=2&amp;ids[]=3". Null or empty input gives an empty string.
        /// </summary>
        private string ParamsToString(Dictionary<string, string> param)
        {
            if (param == null)
            {
                return string.Empty;
            }

            string parameter = string.Empty;

            foreach (var key in param.Keys)
            {
                //配列式のパラメータか。
                if (key.EndsWith("[]"))
                {
                    //文字列を,で配列へ。
                    param[key].Split(',').ForEach(
                        value =>
                        {
                            parameter += '&' + key + '=' + value;
                        });
                    continue;
                }
                //第一パラメータには?を含まない
                if (parameter.Length > 0)
                {
                    parameter += '&';
                }
                parameter += key + '=' + param[key];
            }

            // The leading ? is added only when at least one pair was written.
            return parameter.Length > 0 ? '?' + parameter : string.Empty;
        }

        /// <summary>
        /// Copies src to dest in 1024-byte chunks until Read returns 0, then flushes dest.
        /// </summary>
        private void CopyStream(System.IO.Stream src, System.IO.Stream dest)
        {
            byte[] get = new byte[1024];

            int len = src.Read(get, 0, 1024);
            while (len > 0)
            {
                dest.Write(get, 0, len);
                len = src.Read(get, 0, 1024);
            }

            dest.Flush();
        }

        /// <summary>
        /// Derives an AES key and IV from pass and returns a stream that decrypts value as it is
        /// read. The caller owns the returned stream.
        /// </summary>
        private System.Security.Cryptography.CryptoStream DecryptCBC(string pass, byte[] value)
        {
            var sha256 = new System.Security.Cryptography.SHA256Managed();
            // The SHA-256 digest is turned into its 64-character lowercase hex string.
            byte[] bs = sha256.ComputeHash(Encoding.UTF8.GetBytes(pass));

            var result = new StringBuilder();
            foreach (byte b in bs) result.Append(b.ToString("x2"));
            string hash = result.ToString();

            // The key is the UTF-8 bytes of hex characters 3 through 18, and the IV is the bytes
            // of the last 16. Each is 16 bytes, matching the 128-bit sizes set below.
            byte[] keyByte = Encoding.UTF8.GetBytes(hash.Substring(3, 16));
            byte[] ivByte = Encoding.UTF8.GetBytes(hash.Substring(hash.Length - 16, 16));

            var rijndael = new System.Security.Cryptography.AesManaged();
            rijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            // CBC with PKCS7 padding: a wrong key usually fails the padding check and throws
            // CryptographicException on read.
            rijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
            rijndael.KeySize = 128;
            rijndael.BlockSize = 128;
            var decryptor = rijndael.CreateDecryptor(keyByte, ivByte);

            var dataStream = new System.IO.MemoryStream(value);
            // Nothing is decrypted yet; data is processed only as the returned stream is read.
            var cryptoStream = new System.Security.Cryptography.CryptoStream(dataStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
            return cryptoStream;
        }

        /// <summary>
        /// シーンの遷移時にアップデート時刻を確認するが、確認しないシーンの一覧
        /// </summary>
        public List<string> unCheckScenes
        {
            get
            {
                // Built once on first read; later reads return the same list, so changes to it
                // persist.
                if (this._unCheckScenes == null)
                {
                    _unCheckScenes = new List<string>  {
                           "Initialize",
                           "TapStart",
                           "PlayerCreate",
                           "SoloBattle",
                           "RaidBattle"
                        };
                }
                return this._unCheckScenes;
            }
        }

        /// <summary>
        /// ログインボーナスの更新時刻に達して居たらタイトルに強制的に戻す
        /// </summary>
        /// <returns></returns>
        private bool CheckOverUpdateHour()
        {
            // Each early false leaves prevTime unchanged, so the next full check covers the whole
            // span since the last completed check.
            if (MasterVO.Instance == null || MasterVO.Instance.GameInfoVO == null)
            {
                return false;
            }
            if (App.core.playerVO.isFirst)
            {
                return false;
            }
            if (this.unCheckScenes.Contains(SceneLoader.Instance.currentSceneName))
            {
                return false;
            }
            if (!SceneLoader.Instance.mainOverlayGO.activeSelf)
            {
                return false;
            }
            if (StoryManager.Instance.IsStoryPlaying())
            {
                return false;
            }
            if (TutorialPlayer.Instance.IsPlayingTutorial())
            {
                return false;
            }

            var ret = false;
            // First candidate: the reset hour on prevTime's day.
            var loginBonusUpdateHour = new DateTime(prevTime.Year, prevTime.Month, prevTime.Day, MasterVO.Instance.GameInfoVO.offset_hours_to_reset_login_bonus, 0, 0);
            // Checks each daily reset time from prevTime's day up to now. For example, prevTime
            // 03:00, reset hour 5, now 06:00 the same day: 05:00 lies in [prevTime, now], so the
            // result is true. With prevTime 06:00 and now 04:00 the next day, 05:00 is before
            // prevTime, and the next candidate, 05:00 the next day, is past now, so the result is
            // false.
            do
            {
                if (loginBonusUpdateHour.CompareTo(prevTime) >= 0 && loginBonusUpdateHour.CompareTo(App.Now) <= 0)
                {
                    ret = true;
                }
                loginBonusUpdateHour = loginBonusUpdateHour.AddDays(1);
            } while (!ret && loginBonusUpdateHour.CompareTo(App.Now) < 0);

            // A passed reset stops any tutorial and offers a return to title; the calling request
            // is then dropped.
            if (ret)
            {
                TutorialPlayer.Instance.ForceStopTutorial();
                ConfirmWindow window = ConfirmWindow.Build("確認", "ログインボーナスが更新されました。\nタイトル画面に戻ります。", ()=>App.proxy.fayeProxy.ReturnToTitle(), "閉じる");
                WindowManager.OpenWithModal(window,true);
            }

            // Moved forward so the same reset is reported only once.
            prevTime = App.Now;
            return ret;
        }
    }
}
