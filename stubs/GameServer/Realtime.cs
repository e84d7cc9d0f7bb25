// Stand-in of the game's realtime server (Faye): Bayeux over a WebSocket at /faye. It answers
// /meta/handshake (a clientId), /meta/connect, /meta/subscribe, /meta/unsubscribe and
// /meta/disconnect with successful=true, and fans a publish out to every subscriber of the channel as
// {channel, data, time}. It relays, and hands each publish to its listeners (BattleSim reads the
// battle commands).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    /// <summary>
    /// Handle accepts one WebSocket per request and reassembles its frames, Receive parses each
    /// frame into Bayeux messages, and Process answers them one by one against the shared _clients
    /// map, whose subscriptions and held connects are guarded by _sync. The replies for a frame go
    /// back as one array before any publish from it is fanned out, so a publisher subscribed to its
    /// own channel gets its acknowledgement ahead of the echo. A client must handshake first, and
    /// each later message rebinds it to whatever socket it arrives on. Publish writes to that
    /// socket, matching subscriptions with a one-segment * wildcard and a multi-segment **
    /// wildcard. Sends on a socket are serialised by a per-connection lock, and a client stays
    /// known after its socket closes until it sends /meta/disconnect.
    /// </summary>
    class Realtime
    {
        public const string PATH = "/faye";

        /// <summary>
        /// How long a /meta/connect is held before it is answered (the advice's timeout), so that a
        /// client does not reconnect in a tight loop. The first connect is answered at once.
        /// </summary>
        const int CONNECT_TIMEOUT_MS = 25000;

        static readonly JsonSerializerOptions _json = new JsonSerializerOptions {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>One WebSocket; sends on it are one at a time.</summary>
        class Connection
        {
            public WebSocket Socket;
            public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);

            public async Task Send(JsonArray messages)
            {
                var bytes = Encoding.UTF8.GetBytes(messages.ToJsonString(_json));
                await SendLock.WaitAsync();
                try
                {
                    if (Socket.State == WebSocketState.Open)
                    {
                        await Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                catch (WebSocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    SendLock.Release();
                }
            }
        }

        /// <summary>A Bayeux client: its subscriptions and the connection it was last seen on.</summary>
        class Client
        {
            public string Id;
            public Connection Connection;
            public readonly HashSet<string> Channels = new HashSet<string>();
            public bool Connected;
            public JsonObject HeldConnect;
            public CancellationTokenSource HeldConnectTimer;
        }

        /// <summary>Each publish of a client, once relayed (the battle server reads its commands here).</summary>
        public event Action<string, JsonNode> Published;

        readonly ConcurrentDictionary<string, Client> _clients = new ConcurrentDictionary<string, Client>();
        readonly ConcurrentDictionary<Connection, bool> _connections = new ConcurrentDictionary<Connection, bool>();
        readonly object _sync = new object();

        /// <summary>Refuses connections while set (StandInServer.RealtimeDown).</summary>
        public volatile bool Down;

        public async Task Handle(HttpContext context)
        {
            if (Down)
            {
                context.Response.StatusCode = 503;
                return;
            }
            // Only the WebSocket transport is served, so a long-polling or callback-polling
            // request gets 400 in this stub, unlike a Faye server, which also answers those
            // transports.
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("Bayeux over WebSocket only");
                return;
            }

            var connection = new Connection { Socket = await context.WebSockets.AcceptWebSocketAsync() };
            _connections[connection] = true;
            try
            {
                var buffer = new byte[8192];
                var text = new MemoryStream();
                while (connection.Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    try
                    {
                        result = await connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    }
                    catch (WebSocketException)
                    {
                        break;
                    }
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    text.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;

                    var frame = Encoding.UTF8.GetString(text.ToArray());
                    text.SetLength(0);
                    await Receive(connection, frame);
                }
            }
            finally
            {
                _connections.TryRemove(connection, out _);
                DropConnection(connection);
                if (connection.Socket.State == WebSocketState.Open || connection.Socket.State == WebSocketState.CloseReceived)
                {
                    try
                    {
                        await connection.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    }
                    catch (WebSocketException)
                    {
                    }
                }
            }
        }

        /// <summary>A frame holds one Bayeux message or an array of them; the replies go back as one array.</summary>
        async Task Receive(Connection connection, string frame)
        {
            JsonNode node;
            try
            {
                node = JsonNode.Parse(frame);
            }
            catch (JsonException)
            {
                return;
            }
            var messages = node is JsonArray array ? array.OfType<JsonObject>().ToList() : new List<JsonObject> { node as JsonObject };
            var replies = new JsonArray();
            var deliveries = new List<Action>();
            foreach (var message in messages.Where(m => m != null))
            {
                var reply = Process(connection, message, deliveries);
                if (reply != null) replies.Add(reply);
            }
            if (replies.Count > 0) await connection.Send(replies);
            foreach (var deliver in deliveries) deliver();
        }

        JsonObject Process(Connection connection, JsonObject message, List<Action> deliveries)
        {
            var channel = Str(message, "channel");
            var id = message["id"] == null ? null : message["id"].DeepClone();
            var clientId = Str(message, "clientId");
            var reply = new JsonObject { ["channel"] = channel };
            if (id != null) reply["id"] = id;

            if (string.IsNullOrEmpty(channel))
            {
                reply["successful"] = false;
                reply["error"] = "400::Missing channel";
                return reply;
            }

            if (channel == "/meta/handshake")
            {
                var client = new Client { Id = GameState.NewToken(16), Connection = connection };
                _clients[client.Id] = client;
                reply["successful"] = true;
                reply["version"] = "1.0";
                // Only websocket is advertised, whereas a Faye server lists its polling transports
                // here as well.
                reply["supportedConnectionTypes"] = new JsonArray("websocket");
                reply["clientId"] = client.Id;
                reply["advice"] = Advice("retry");
                return reply;
            }

            Client known;
            if (clientId == null || !_clients.TryGetValue(clientId, out known))
            {
                if (!channel.StartsWith("/meta/") && clientId == null)
                {
                    // A publish without a client (Faye allows it): relayed, nobody to bind.
                    known = null;
                }
                else
                {
                    reply["successful"] = false;
                    reply["error"] = "401:" + clientId + ":Unknown client";
                    reply["advice"] = Advice("handshake");
                    return reply;
                }
            }
            if (known != null) known.Connection = connection;
            if (clientId != null) reply["clientId"] = clientId;

            switch (channel)
            {
                case "/meta/connect":
                    reply["successful"] = true;
                    reply["advice"] = Advice("retry");
                    return Connect(known, reply);

                case "/meta/subscribe":
                case "/meta/unsubscribe":
                    var subscription = message["subscription"];
                    var names = subscription is JsonArray list ? list.Select(n => (string)n).ToList() : new List<string> { (string)subscription };
                    reply["subscription"] = subscription == null ? null : subscription.DeepClone();
                    if (names.Count == 0 || names.Any(n => !ValidChannel(n) || n.StartsWith("/meta/")))
                    {
                        reply["successful"] = false;
                        reply["error"] = "405:" + string.Join(",", names) + ":Invalid channel";
                        return reply;
                    }
                    lock (_sync)
                    {
                        foreach (var name in names)
                        {
                            if (channel == "/meta/subscribe") known.Channels.Add(name);
                            else known.Channels.Remove(name);
                        }
                    }
                    reply["successful"] = true;
                    return reply;

                case "/meta/disconnect":
                    _clients.TryRemove(known.Id, out _);
                    AnswerHeldConnect(known);
                    reply["successful"] = true;
                    return reply;
            }

            if (channel.StartsWith("/meta/"))
            {
                reply["successful"] = false;
                reply["error"] = "403:" + channel + ":Unknown meta channel";
                return reply;
            }
            if (!ValidChannel(channel) || channel.Contains("*"))
            {
                reply["successful"] = false;
                reply["error"] = "405:" + channel + ":Invalid channel";
                return reply;
            }

            // A publish: acknowledged to the publisher, then delivered (services are not relayed).
            reply["successful"] = true;
            if (!channel.StartsWith("/service/"))
            {
                var data = message["data"] == null ? null : message["data"].DeepClone();
                deliveries.Add(() => Publish(channel, data));
                if (Published != null) deliveries.Add(() => Published(channel, data));
            }
            return reply;
        }

        /// <summary>
        /// The first connect of a client is answered at once; a later one is held until the next
        /// connect or CONNECT_TIMEOUT_MS, as a Bayeux server does, while deliveries go out on their own.
        /// </summary>
        JsonObject Connect(Client client, JsonObject reply)
        {
            lock (_sync)
            {
                if (!client.Connected)
                {
                    client.Connected = true;
                    return reply;
                }
            }
            AnswerHeldConnect(client);
            var timer = new CancellationTokenSource();
            lock (_sync)
            {
                client.HeldConnect = reply;
                client.HeldConnectTimer = timer;
            }
            Task.Delay(CONNECT_TIMEOUT_MS, timer.Token).ContinueWith(t => {
                if (!t.IsCanceled) AnswerHeldConnect(client);
            });
            return null;
        }

        void AnswerHeldConnect(Client client)
        {
            JsonObject held;
            lock (_sync)
            {
                held = client.HeldConnect;
                client.HeldConnect = null;
                if (client.HeldConnectTimer != null) client.HeldConnectTimer.Cancel();
                client.HeldConnectTimer = null;
            }
            if (held != null) client.Connection.Send(new JsonArray(held)).Wait();
        }

        /// <summary>
        /// Sends data on a channel to every client subscribed to it (also through /a/* and /a/**),
        /// as {channel, data, time} with time in seconds since 1970.
        /// </summary>
        public void Publish(string channel, JsonNode data)
        {
            List<Client> targets;
            lock (_sync)
            {
                targets = _clients.Values.Where(c => c.Channels.Any(s => Matches(s, channel))).ToList();
            }
            var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
            foreach (var client in targets)
            {
                var message = new JsonObject {
                    ["channel"] = channel,
                    ["data"] = data == null ? null : data.DeepClone(),
                    ["time"] = time,
                };
                // A message for a client whose socket has closed is lost, because Send skips a
                // socket that is not open, whereas a Faye server queues it and delivers it on the
                // client's next connect.
                client.Connection.Send(new JsonArray(message)).Wait();
            }
        }

        /// <summary>A connection went away: its clients stay known (a client may come back on a new socket) until disconnect.</summary>
        void DropConnection(Connection connection)
        {
            foreach (var client in _clients.Values.Where(c => c.Connection == connection).ToList())
            {
                lock (_sync)
                {
                    client.HeldConnect = null;
                    if (client.HeldConnectTimer != null) client.HeldConnectTimer.Cancel();
                    client.HeldConnectTimer = null;
                    client.Connected = false;
                }
            }
        }

        public void CloseAll()
        {
            foreach (var connection in _connections.Keys.ToList())
            {
                try
                {
                    connection.Socket.Abort();
                }
                catch (Exception)
                {
                    // The socket went with its request already (the server is stopping).
                }
            }
            foreach (var client in _clients.Values)
            {
                if (client.HeldConnectTimer != null) client.HeldConnectTimer.Cancel();
            }
        }

        static JsonObject Advice(string reconnect)
        {
            return new JsonObject { ["reconnect"] = reconnect, ["interval"] = 0, ["timeout"] = CONNECT_TIMEOUT_MS };
        }

        static bool ValidChannel(string name)
        {
            return !string.IsNullOrEmpty(name) && name.StartsWith("/") && !name.Contains("//");
        }

        /// <summary>"/a/b" matches itself, "/a/*" (one more segment) and "/a/**" (any more).</summary>
        static bool Matches(string subscription, string channel)
        {
            if (subscription == channel) return true;
            if (subscription.EndsWith("/**"))
            {
                var prefix = subscription.Substring(0, subscription.Length - 2);
                return channel.StartsWith(prefix) && channel.Length > prefix.Length;
            }
            if (subscription.EndsWith("/*"))
            {
                var prefix = subscription.Substring(0, subscription.Length - 1);
                return channel.StartsWith(prefix) && channel.Length > prefix.Length && channel.IndexOf('/', prefix.Length) < 0;
            }
            return false;
        }

        static string Str(JsonObject message, string key)
        {
            var value = message[key];
            return value != null && value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : null;
        }
    }
}
