/*
 * Exercises the game's core loader, its JSON-to-VO copying and its matching-list count in-process.
 * ApiServer binds a local HttpListener, answers each incoming request on its own thread with the
 * next scripted reply, and records every request. AppLoaderTests point ServerConfig at that server
 * and drive AppLoader.GetJSON by running frames with Player.RunUntil until a callback fires.
 * Json2VoTests feed one JSON object to BaseProxy.json2vo. MatchingListTests toggle filters and
 * blocks on shared singletons and recompute isExistenceMatchingList. Tests that touch Player reset
 * it first, since its state outlives each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Jalriren.Core;
using Jalriren.Proxy;
using Jalriren.VO;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in (frame loop, PlayerPrefs file) is one per process: a test that starts the
// game must not run beside another that saves PlayerPrefs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalriren.Tests
{
    /// <summary>A throwaway API server on 127.0.0.1: each request gets the next scripted answer; what came in is kept.</summary>
    sealed class ApiServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Replies in arrival order, each writing one response. Answer fills it on the test thread
        /// and Serve drains it on the listener thread, so both sides lock it.
        /// </summary>
        readonly Queue<Action<HttpListenerResponse>> _answers = new Queue<Action<HttpListenerResponse>>();
        /// <summary>
        /// Every request Serve accepted, scripted or not, in arrival order; index 0 is the first
        /// request this server saw.
        /// </summary>
        public readonly List<HttpListenerRequest> requests = new List<HttpListenerRequest>();
        public readonly int port;

        public ApiServer()
        {
            // Tries 19100, 19101 and so on until Start succeeds. A port already in use throws
            // HttpListenerException, and the prefix list is cleared so the next attempt registers
            // only the new port.
            for (port = 19100; ; port++)
            {
                try { _listener.Prefixes.Add("http://127.0.0.1:" + port + "/"); _listener.Start(); break; }
                catch (HttpListenerException) { _listener.Prefixes.Clear(); }
            }
            // Background, so a thread still blocked in GetContext does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Answer(string json, string setCookie = null)
        {
            // Nothing is sent here: the reply waits for the next request to arrive. The cookie
            // header is added before the body is written, because headers go out once output
            // starts.
            lock (_answers) _answers.Enqueue(r =>
            {
                if (setCookie != null) r.Headers.Add("Set-Cookie", setCookie);
                var bytes = Encoding.UTF8.GetBytes(json);
                r.OutputStream.Write(bytes, 0, bytes.Length);
            });
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext c;
                // GetContext blocks; Dispose closes the listener, which makes it throw and ends
                // this thread.
                try { c = _listener.GetContext(); } catch (HttpListenerException) { return; }
                Action<HttpListenerResponse> answer;
                // A request with no reply queued is still recorded and gets status 404 with an
                // empty body; Close sends whatever the reply wrote.
                lock (_answers) answer = _answers.Count > 0 ? _answers.Dequeue() : null;
                lock (requests) requests.Add(c.Request);
                if (answer != null) answer(c.Response); else c.Response.StatusCode = 404;
                c.Response.Close();
            }
        }

        public void Dispose() { _listener.Close(); }
    }

    [Collection("Player")]
    public class AppLoaderTests : IDisposable
    {
        readonly ApiServer _server = new ApiServer();

        public AppLoaderTests()
        {
            // xUnit builds a new instance per test, so each test gets a fresh Player, an App
            // placeholder and a ServerConfig aimed at its own server's port.
            Player.Reset();
            Player.CreatePlaceholder("App", null);
            ServerConfig.Instance.SetConfigFromDebugInput("127.0.0.1:" + _server.port);
        }

        public void Dispose() { _server.Dispose(); }

        /// <summary>Sends a GET through the game's loader and runs frames until it has been answered.</summary>
        (JsonData body, WWW error, bool answered) Get(string json, Dictionary<string, string> param = null)
        {
            _server.Answer(json);
            JsonData body = null; WWW error = null;
            // answered compares the request count before and after the call, which shows the
            // request reached the server even when neither callback ran.
            int before = _server.requests.Count;
            AppLoader.Instance.GetJSON("/api/x.json", param, b => body = b, w => error = w, isShowModal: false);
            Player.RunUntil(() => body != null || error != null, 1);
            // Runs a further 0.2 with a condition that never holds, so a reply that fires no
            // callback has finished before the count is read.
            Player.RunUntil(() => false, 0.2f);
            return (body, error, _server.requests.Count > before);
        }

        [Fact]
        public void AnAnswerGoesToTheCallbackThatItsStatusNames()
        {
            var ok = Get("{\"response\":{\"head\":{\"status\":0},\"body\":{\"a\":1}}}");
            Assert.Equal(1, (int)ok.body["a"]);
            Assert.Null(ok.error);

            // A nonzero status goes only to the error callback. A reply with no body goes to
            // neither callback, though the server was reached.
            var notFound = Get("{\"response\":{\"head\":{\"status\":2,\"message\":\"m\"},\"body\":{}}}");
            Assert.Null(notFound.body);
            Assert.NotNull(notFound.error);

            var noBody = Get("{\"response\":{\"head\":{\"status\":0}}}");
            Assert.True(noBody.answered);
            Assert.Null(noBody.body);
            Assert.Null(noBody.error);
        }

        [Fact]
        public void AnEncryptedBodyIsReadWithTheAssetsVersionKey()
        {
            // The cipher below follows the key derivation this test expects. It takes the
            // lowercase hex SHA-256 of assets_version; the key is the 16 characters from index 3
            // and the IV is the last 16 (48 to 63). The gzipped plaintext is AES-CBC encrypted
            // with the default PKCS7 padding and sent as base64 in cdata, with length giving the
            // uncompressed byte count.
            ServerConfig.Instance.SetConfig(JsonMapper.ToObject("{\"client_id\":\"c\",\"assets_version\":\"v7\"}"));
            var plain = Encoding.UTF8.GetBytes("{\"secret\":\"yes\"}");
            var packed = new MemoryStream();
            // leaveOpen keeps packed usable after the GZipStream is disposed; disposing first
            // flushes the gzip trailer into it.
            using (var gzip = new GZipStream(packed, CompressionMode.Compress, true)) gzip.Write(plain, 0, plain.Length);
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("v7"))).ToLowerInvariant();
            var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(hash.Substring(3, 16));
            aes.IV = Encoding.UTF8.GetBytes(hash.Substring(48, 16));
            var cipher = aes.EncryptCbc(packed.ToArray(), aes.IV);

            var answer = Get("{\"response\":{\"head\":{\"status\":0},\"body\":{\"cdata\":\"" + Convert.ToBase64String(cipher) + "\",\"length\":" + plain.Length + "}}}");

            Assert.Equal("yes", (string)answer.body["secret"]);
        }

        [Fact]
        public void TheQueryRepeatsArrayKeysAndTheCookieFollowsTheLastSetCookie()
        {
            // The first request is y.json, answered with a Set-Cookie; the second, sent through
            // Get, carries the cookie back.
            _server.Answer("{\"response\":{\"head\":{\"status\":0},\"body\":{}}}", "sid=abc; path=/; HttpOnly");
            bool done = false;
            AppLoader.Instance.GetJSON("/api/y.json", new Dictionary<string, string> { { "a", "1" }, { "ids[]", "2,3" } }, b => done = true, isShowModal: false);
            Player.RunUntil(() => done, 3);
            Get("{\"response\":{\"head\":{\"status\":0},\"body\":{}}}");

            // The comma-separated value of a key ending in [] becomes one repeated pair per item,
            // and the brackets reach the server unescaped.
            Assert.Equal("/api/y.json?a=1&ids[]=2&ids[]=3", _server.requests[0].RawUrl);
            // The cookie sent back is the Set-Cookie value with its path attribute dropped and
            // HttpOnly kept.
            Assert.Equal("sid=abc; HttpOnly", _server.requests[1].Headers["Cookie"]);
        }
    }

    public class Json2VoTests
    {
        class Vo
        {
            public int i; public bool b; public string s; public double d; public float f = 5f;
            public List<int> list;
            public int p { get; set; }
            public int kept = 9;
        }

        [Fact]
        public void OnlyScalarMembersOfTheSameNameAreCopied()
        {
            var vo = new Vo();
            BaseProxy.json2vo(vo, JsonMapper.ToObject("{\"i\":1,\"b\":true,\"s\":\"x\",\"d\":3,\"f\":1.5,\"list\":[1],\"p\":4,\"kept\":null,\"I\":7,\"o\":{\"i\":2}}"));

            Assert.Equal(1, vo.i);
            Assert.True(vo.b);
            Assert.Equal("x", vo.s);
            Assert.Equal(3.0, vo.d);
            Assert.Equal(5f, vo.f);
            Assert.Null(vo.list);
            Assert.Equal(4, vo.p);
            Assert.Equal(9, vo.kept);
        }
    }

    [Collection("Player")]
    public class MatchingListTests
    {
        static MatchingVO Matching(int owner, int raid, int difficulty)
        {
            return new MatchingVO { owner_id = owner, raid_code = raid, difficulty = difficulty };
        }

        [Fact]
        public void TheListCountsOnlyEntriesThatPassTheFiltersAndBlocks()
        {
            // FilterStatus, the core and the player's block list outlive a test, so they are
            // emptied before counting.
            Player.Reset();
            Player.CreatePlaceholder("App", null);
            var core = App.core;
            var filter = FilterStatus.Instance;
            filter.battleFilter.Clear();
            filter.difficultFilter.Clear();
            core.playerVO.blocked_players.Clear();

            core.currentMatchingList.Clear();
            core.UpdateExistenceMatchingList();
            Assert.False(core.isExistenceMatchingList.Value);

            core.currentMatchingList.Add(Matching(10, 100, 1));
            core.UpdateExistenceMatchingList();
            Assert.True(core.isExistenceMatchingList.Value);

            // A block whose sender_id equals an entry's owner_id hides that entry.
            core.playerVO.blocked_players.Add(new BlockVO { sender_id = 10 });
            core.UpdateExistenceMatchingList();
            Assert.False(core.isExistenceMatchingList.Value);

            core.playerVO.blocked_players.Clear();
            // The filter sets name what to hide: raid 100 in battleFilter drops the only entry.
            filter.battleFilter.Add(100);
            core.UpdateExistenceMatchingList();
            Assert.False(core.isExistenceMatchingList.Value);

            // The second entry passes battleFilter, but its difficulty 2 is hidden; once
            // difficultFilter is cleared, that entry alone makes the list non-empty.
            core.currentMatchingList.Add(Matching(11, 200, 2));
            filter.difficultFilter.Add(2);
            core.UpdateExistenceMatchingList();
            Assert.False(core.isExistenceMatchingList.Value);

            filter.difficultFilter.Clear();
            core.UpdateExistenceMatchingList();
            Assert.True(core.isExistenceMatchingList.Value);
        }
    }
}
