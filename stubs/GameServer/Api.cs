// Stand-in of the game's API server: the paths the client's proxies (src/Jalriren/Proxy/*.cs) call,
// answered in the envelope AppLoader reads, {"response":{"head":{"status":N[,"message":…]},"body":…}},
// with plain (unencrypted) bodies. Identity comes from the session cookie that login sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    /// <summary>A refused call: head.status (AppLoader's STATUS_*) and head.message.</summary>
    public class ApiException : Exception
    {
        public readonly int Status;

        public ApiException(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    partial class Api
    {
        public const int STATUS_SUCCESS = 0;
        public const int STATUS_PLAYER_ERROR = 1;
        public const int STATUS_PLAYER_NOT_FOUND = 2;

        public const string SESSION_COOKIE = "_jalriren_session";

        static readonly JsonSerializerOptions _json = new JsonSerializerOptions {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        enum Need { Nothing, User, Player }

        class Route
        {
            public string Method;
            public string[] Segments;
            public Need Need;
            public Func<Request, JsonNode> Handler;
        }

        /// <summary>One call: its body, path arguments, query, and who made it.</summary>
        class Request
        {
            public HttpContext Context;
            public JsonObject Body;
            public Dictionary<string, string> Args = new Dictionary<string, string>();
            public User User;
            public Player Player;
            public string SetCookie;

            public string Query(string key)
            {
                var values = Context.Request.Query[key];
                return values.Count == 0 ? null : values[0];
            }

            public int Arg(string key)
            {
                int value;
                if (!int.TryParse(Args[key], out value)) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                return value;
            }
        }

        readonly StandInServer _server;
        readonly List<Route> _routes = new List<Route>();

        GameState S { get { return _server.State; } }

        public Api(StandInServer server)
        {
            _server = server;
            AddBootRoutes();
            AddHomeRoutes();
            AddRaidRoutes();
            AddBattleRoutes();
            AddSocialRoutes();
            AddMapRoutes();
            AddShopRoutes();
            AddUnitRoutes();
            AddProduceRoutes();
            AddGachaRoutes();
        }

        void Get(string path, Need need, Func<Request, JsonNode> handler)
        {
            _routes.Add(new Route { Method = "GET", Segments = path.Split('/'), Need = need, Handler = handler });
        }

        void Post(string path, Need need, Func<Request, JsonNode> handler)
        {
            _routes.Add(new Route { Method = "POST", Segments = path.Split('/'), Need = need, Handler = handler });
        }

        /// <summary>
        /// "/api/players/check_player_created.json" is matched as "players/check_player_created";
        /// "/debug/…" keeps its "debug/" prefix.
        /// </summary>
        static string RoutePath(string path)
        {
            if (path.StartsWith("/api/")) path = path.Substring("/api/".Length);
            else path = path.TrimStart('/');
            if (path.EndsWith(".json")) path = path.Substring(0, path.Length - ".json".Length);
            return path.TrimEnd('/');
        }

        Route Match(string method, string path, Dictionary<string, string> args)
        {
            var segments = path.Split('/');
            // A literal segment wins over a parameter: parties/recommend before parties/{index}.
            foreach (var route in _routes.OrderBy(r => r.Segments.Count(s => s.StartsWith("{"))))
            {
                if (route.Method != method || route.Segments.Length != segments.Length) continue;
                args.Clear();
                var matched = true;
                for (int i = 0; i < segments.Length && matched; i++)
                {
                    var pattern = route.Segments[i];
                    if (pattern.StartsWith("{")) args[pattern.Trim('{', '}')] = segments[i];
                    else matched = pattern == segments[i];
                }
                if (matched) return route;
            }
            return null;
        }

        public async Task Handle(HttpContext context)
        {
            var method = context.Request.Method.ToUpperInvariant();
            var path = RoutePath(context.Request.Path.Value);
            var request = new Request { Context = context };

            var route = Match(method, path, request.Args);
            if (route == null)
            {
                _server.WriteLog(method + " " + context.Request.Path + context.Request.QueryString + " -> 404");
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync("Not Found");
                return;
            }

            if (method == "POST")
            {
                string text;
                using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                {
                    text = await reader.ReadToEndAsync();
                }
                try
                {
                    var node = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
                    request.Body = node as JsonObject ?? new JsonObject();
                }
                catch (JsonException)
                {
                    context.Response.StatusCode = 400;
                    await context.Response.WriteAsync("Bad Request");
                    return;
                }
            }
            else
            {
                request.Body = new JsonObject();
            }

            int status;
            string bodyText = "{}";
            string message = null;
            lock (S.Sync)
            {
                request.User = S.SessionUser(SessionToken(context));
                if (route.Need != Need.Nothing && request.User == null)
                {
                    // AppLoader reads the "HTTP/1.1 401 Unauthorized" status line and returns to
                    // the title.
                    status = -1;
                }
                else
                {
                    try
                    {
                        if (route.Need == Need.Player)
                        {
                            request.Player = S.PlayerOf(request.User);
                            if (request.Player == null) throw new ApiException(STATUS_PLAYER_NOT_FOUND, "プレイヤーが見つかりません。");
                        }
                        var body = route.Handler(request) ?? new JsonObject();
                        // Serialized inside the lock: the body may hold live parts of the state.
                        bodyText = body.ToJsonString(_json);
                        status = STATUS_SUCCESS;
                    }
                    catch (ApiException e)
                    {
                        status = e.Status;
                        message = e.Message;
                    }
                }
            }

            _server.WriteLog(method + " " + context.Request.Path + context.Request.QueryString + " -> " + (status < 0 ? "401" : status.ToString()));
            if (status < 0)
            {
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync("Unauthorized");
                return;
            }

            var head = new JsonObject { ["status"] = status };
            if (message != null) head["message"] = message;
            if (request.SetCookie != null)
            {
                context.Response.Headers.Append("Set-Cookie", SESSION_COOKIE + "=" + request.SetCookie + "; path=/; HttpOnly");
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync("{\"response\":{\"head\":" + head.ToJsonString(_json) + ",\"body\":" + bodyText + "}}");
        }

        /// <summary>
        /// The client sends back its last Set-Cookie minus the path attribute, e.g.
        /// "_jalriren_session=…; HttpOnly".
        /// </summary>
        static string SessionToken(HttpContext context)
        {
            foreach (var header in context.Request.Headers["Cookie"])
            {
                foreach (var part in header.Split(';'))
                {
                    var pair = part.Trim();
                    if (pair.StartsWith(SESSION_COOKIE + "=")) return pair.Substring(SESSION_COOKIE.Length + 1);
                }
            }
            return null;
        }

        // ---- helpers shared by the route files

        string Now()
        {
            return S.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        static int Int(JsonObject body, string key, int fallback = 0)
        {
            var value = body[key];
            if (value == null) return fallback;
            int parsed;
            switch (value.GetValueKind())
            {
                case JsonValueKind.Number:
                    if (int.TryParse(value.ToJsonString(), out parsed)) return parsed;
                    break;
                case JsonValueKind.String:
                    if (int.TryParse(value.GetValue<string>(), out parsed)) return parsed;
                    break;
                case JsonValueKind.True:
                    return 1;
                case JsonValueKind.False:
                    return 0;
            }
            throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
        }

        static bool Bool(JsonObject body, string key, bool fallback = false)
        {
            var value = body[key];
            if (value == null) return fallback;
            switch (value.GetValueKind())
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return value.ToJsonString() != "0";
                case JsonValueKind.String: return value.GetValue<string>() == "true" || value.GetValue<string>() == "1";
            }
            return fallback;
        }

        static string Str(JsonObject body, string key)
        {
            var value = body[key];
            if (value == null) return null;
            return value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
        }

        static JsonArray Array(IEnumerable<JsonNode> nodes)
        {
            return new JsonArray(nodes.Select(n => n == null ? null : n.DeepClone()).ToArray());
        }
    }
}
