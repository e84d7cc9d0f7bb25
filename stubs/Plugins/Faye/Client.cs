// Stand-in of the Faye client (namespace Faye): a Bayeux client over a WebSocket
// (System.Net.WebSockets). It hand-shakes, keeps /meta/connect going, subscribes (calling back
// when the server acknowledges), unsubscribes, publishes (a promise settled by the server's
// answer) and disconnects. The socket is read on a background task; everything that reaches the
// game (messages, acknowledgements, "transport:up"/"transport:down") is handed over only when
// HandleMessage() is called, on the frame loop. After a dropped link it connects, hand-shakes and
// subscribes again.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using LitJson;

namespace Faye
{
    public class Client
    {
        const int RetrySeconds = 1;

        public Action<string> onTrigger;

        readonly Uri _uri;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly ConcurrentQueue<Incoming> _incoming = new ConcurrentQueue<Incoming>();
        readonly Channel<Outgoing> _outgoing = Channel.CreateUnbounded<Outgoing>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        volatile Link _link;
        int _connections;

        // Protocol state: touched on the frame loop only.
        readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        readonly Dictionary<string, Action<JsonData>> _replies = new Dictionary<string, Action<JsonData>>();
        readonly Dictionary<string, RSG.Utils.Promise<int>> _publishes = new Dictionary<string, RSG.Utils.Promise<int>>();
        readonly List<KeyValuePair<JsonData, RSG.Utils.Promise<int>>> _waitingPublishes = new List<KeyValuePair<JsonData, RSG.Utils.Promise<int>>>();
        readonly List<Action> _posted = new List<Action>();
        string _clientId;
        bool _socketOpen;
        bool _handshaking;
        bool? _reportedUp;
        bool _disconnected;
        bool _connectInFlight;
        int _connection;
        double _connectAt = -1;
        double _handshakeAt = -1;
        int _nextId;

        class Subscription
        {
            public readonly List<Action<JsonData>> handlers = new List<Action<JsonData>>();
            public readonly List<Action> waiting = new List<Action>();
            public bool requested;
            public bool acknowledged;
        }

        /// <summary>An open socket and its number: what is sent goes only on the connection it was meant for.</summary>
        class Link
        {
            public ClientWebSocket socket;
            public int connection;
        }

        class Incoming
        {
            public int connection;
            public bool up;
            public bool down;
            public string text;
        }

        class Outgoing
        {
            public int connection;
            public string text;
            public bool close;
        }

        public Client(string url)
        {
            var builder = new UriBuilder(url);
            if (builder.Scheme == "http") builder.Scheme = "ws";
            else if (builder.Scheme == "https") builder.Scheme = "wss";
            _uri = builder.Uri;
            Task.Run(() => RunSocketAsync(_cts.Token));
            Task.Run(() => RunSendAsync(_cts.Token));
        }

        // ---- the game's calls (frame loop) ----

        public void Subscribe(string channel, Action<JsonData> onMessage, Action onSubscribed = null)
        {
            Subscription subscription;
            if (!_subscriptions.TryGetValue(channel, out subscription))
            {
                subscription = new Subscription();
                _subscriptions[channel] = subscription;
            }
            subscription.handlers.Add(onMessage);
            if (onSubscribed != null)
            {
                if (subscription.acknowledged) _posted.Add(onSubscribed);
                else subscription.waiting.Add(onSubscribed);
            }
            if (_clientId != null && !subscription.requested) SendSubscribe(channel, subscription);
        }

        public void Subscribe(List<string> channels, Action<JsonData> onMessage, Action onSubscribed = null)
        {
            int left = channels.Count;
            Action one = null;
            if (onSubscribed != null)
            {
                one = () =>
                {
                    left--;
                    if (left == 0) onSubscribed();
                };
            }
            foreach (var channel in channels) Subscribe(channel, onMessage, one);
        }

        /// <summary>Drops the channel's handlers; onUnsubscribed gets the server's answer.</summary>
        public void Unsubscribe(string channel, Action<JsonData> onUnsubscribed)
        {
            _subscriptions.Remove(channel);
            if (_clientId == null) return;
            var message = NewMessage("/meta/unsubscribe");
            message["subscription"] = channel;
            if (onUnsubscribed != null) _replies[(string)message["id"]] = onUnsubscribed;
            Send(message);
        }

        /// <summary>Sends data on a channel; the promise resolves with the message id once the
        /// server accepts it, and is rejected if the server refuses it or the link is down.</summary>
        public RSG.Utils.Promise<int> Publish(string channel, Message data)
        {
            var promise = new RSG.Utils.Promise<int>();
            var message = NewMessage(channel);
            message["data"] = data;
            if (_disconnected || (_reportedUp == false && _clientId == null))
            {
                _posted.Add(() => promise.Reject(new Exception("Faye: transport is down; not published to " + channel)));
            }
            else if (_clientId == null)
            {
                _waitingPublishes.Add(new KeyValuePair<JsonData, RSG.Utils.Promise<int>>(message, promise));
            }
            else
            {
                SendPublish(message, promise);
            }
            return promise;
        }

        /// <summary>Hands over what arrived since the last call: replies, messages to the
        /// channels' handlers, and the transport's up and down.</summary>
        public void HandleMessage()
        {
            if (_disconnected) return;
            var posted = _posted.ToArray();
            _posted.Clear();
            foreach (var action in posted) action();

            Incoming item;
            while (!_disconnected && _incoming.TryDequeue(out item))
            {
                if (item.up) OnSocketUp(item.connection);
                else if (item.down) OnSocketDown();
                else OnText(item.text);
            }
            if (_disconnected) return;

            double now = _clock.Elapsed.TotalSeconds;
            if (_socketOpen && _clientId == null && !_handshaking && _handshakeAt >= 0 && now >= _handshakeAt) SendHandshake();
            if (_clientId != null && !_connectInFlight && _connectAt >= 0 && now >= _connectAt) SendConnect();
        }

        public void Disconnect()
        {
            if (_disconnected) return;
            _disconnected = true;
            if (_clientId != null && _socketOpen) Send(NewMessage("/meta/disconnect"));
            _clientId = null;
            _outgoing.Writer.TryWrite(new Outgoing { connection = _connection, close = true });
        }

        // ---- protocol (frame loop) ----

        JsonData NewMessage(string channel)
        {
            var message = new JsonData();
            message["channel"] = channel;
            message["id"] = (++_nextId).ToString();
            if (_clientId != null) message["clientId"] = _clientId;
            return message;
        }

        void Send(JsonData message)
        {
            _outgoing.Writer.TryWrite(new Outgoing { connection = _connection, text = "[" + message.ToJson() + "]" });
        }

        void SendHandshake()
        {
            _handshaking = true;
            _handshakeAt = -1;
            var message = NewMessage("/meta/handshake");
            message["version"] = "1.0";
            var types = new JsonData();
            types.Add("websocket");
            message["supportedConnectionTypes"] = types;
            Send(message);
        }

        void SendConnect()
        {
            _connectInFlight = true;
            _connectAt = -1;
            var message = NewMessage("/meta/connect");
            message["connectionType"] = "websocket";
            Send(message);
        }

        void SendSubscribe(string channel, Subscription subscription)
        {
            subscription.requested = true;
            var message = NewMessage("/meta/subscribe");
            message["subscription"] = channel;
            Send(message);
        }

        void SendPublish(JsonData message, RSG.Utils.Promise<int> promise)
        {
            message["clientId"] = _clientId;
            _publishes[(string)message["id"]] = promise;
            Send(message);
        }

        void OnSocketUp(int connection)
        {
            _connection = connection;
            _socketOpen = true;
            SendHandshake();
        }

        void OnSocketDown()
        {
            bool wasOpen = _socketOpen;
            _socketOpen = false;
            _clientId = null;
            _handshaking = false;
            _connectInFlight = false;
            _connectAt = -1;
            _handshakeAt = -1;
            _replies.Clear();
            foreach (var subscription in _subscriptions.Values)
            {
                subscription.requested = false;
                subscription.acknowledged = false;
            }
            var failed = new List<RSG.Utils.Promise<int>>(_publishes.Values);
            foreach (var waiting in _waitingPublishes) failed.Add(waiting.Value);
            _publishes.Clear();
            _waitingPublishes.Clear();
            if (wasOpen || _reportedUp != false)
            {
                _reportedUp = false;
                Trigger("transport:down");
            }
            foreach (var promise in failed) promise.Reject(new Exception("Faye: transport went down before the server answered"));
        }

        void OnText(string text)
        {
            JsonData parsed;
            try
            {
                parsed = JsonMapper.ToObject(text);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("Faye: unreadable message from server: " + ex.Message);
                return;
            }
            if (parsed.IsArray)
            {
                for (int i = 0; i < parsed.Count; i++) OnMessage(parsed[i]);
            }
            else if (parsed.IsObject)
            {
                OnMessage(parsed);
            }
        }

        static bool Has(JsonData message, string key) { return message.IsObject && message.Keys.Contains(key); }

        static string Str(JsonData message, string key)
        {
            if (!Has(message, key) || message[key] == null) return null;
            return message[key].IsString ? (string)message[key] : message[key].ToJson();
        }

        static bool Successful(JsonData message)
        {
            return Has(message, "successful") && message["successful"] != null && message["successful"].IsBoolean && (bool)message["successful"];
        }

        static double AdviceInterval(JsonData message)
        {
            if (!Has(message, "advice") || message["advice"] == null || !Has(message["advice"], "interval")) return 0;
            var interval = message["advice"]["interval"];
            if (interval.IsInt) return (int)interval / 1000.0;
            if (interval.IsLong) return (long)interval / 1000.0;
            if (interval.IsDouble) return (double)interval / 1000.0;
            return 0;
        }

        static string AdviceReconnect(JsonData message)
        {
            if (!Has(message, "advice") || message["advice"] == null) return null;
            return Str(message["advice"], "reconnect");
        }

        void OnMessage(JsonData message)
        {
            string channel = Str(message, "channel");
            if (channel == null) return;
            double now = _clock.Elapsed.TotalSeconds;
            switch (channel)
            {
                case "/meta/handshake":
                    _handshaking = false;
                    if (Successful(message))
                    {
                        _clientId = Str(message, "clientId");
                        _connectAt = now + AdviceInterval(message);
                        if (_reportedUp != true)
                        {
                            _reportedUp = true;
                            Trigger("transport:up");
                        }
                        foreach (var pair in _subscriptions)
                        {
                            if (!pair.Value.requested) SendSubscribe(pair.Key, pair.Value);
                        }
                        var waiting = _waitingPublishes.ToArray();
                        _waitingPublishes.Clear();
                        foreach (var pair in waiting) SendPublish(pair.Key, pair.Value);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Faye: handshake refused: " + Str(message, "error"));
                        _handshakeAt = now + Math.Max(RetrySeconds, AdviceInterval(message));
                    }
                    return;
                case "/meta/connect":
                    _connectInFlight = false;
                    if (Successful(message))
                    {
                        _connectAt = now + AdviceInterval(message);
                    }
                    else if (AdviceReconnect(message) == "none")
                    {
                        _connectAt = -1;
                    }
                    else
                    {
                        // The server no longer knows this client: hand-shake and subscribe again.
                        _clientId = null;
                        foreach (var subscription in _subscriptions.Values)
                        {
                            subscription.requested = false;
                            subscription.acknowledged = false;
                        }
                        _handshakeAt = now + AdviceInterval(message);
                    }
                    return;
                case "/meta/subscribe":
                    OnSubscribeReply(message);
                    return;
                case "/meta/unsubscribe":
                case "/meta/disconnect":
                    OnReply(message);
                    return;
            }
            if (Has(message, "successful"))
            {
                OnPublishReply(message);
                return;
            }
            if (Has(message, "data"))
            {
                Subscription subscription;
                if (!_subscriptions.TryGetValue(channel, out subscription)) return;
                foreach (var handler in subscription.handlers.ToArray()) handler(message);
            }
        }

        void OnSubscribeReply(JsonData message)
        {
            string channel = Str(message, "subscription");
            Subscription subscription;
            if (channel == null || !_subscriptions.TryGetValue(channel, out subscription)) return;
            if (!Successful(message))
            {
                subscription.requested = false;
                UnityEngine.Debug.LogWarning("Faye: subscription to " + channel + " refused: " + Str(message, "error"));
                return;
            }
            subscription.acknowledged = true;
            var waiting = subscription.waiting.ToArray();
            subscription.waiting.Clear();
            foreach (var callback in waiting) callback();
        }

        void OnReply(JsonData message)
        {
            string id = Str(message, "id");
            Action<JsonData> callback;
            if (id == null || !_replies.TryGetValue(id, out callback)) return;
            _replies.Remove(id);
            callback(message);
        }

        void OnPublishReply(JsonData message)
        {
            string id = Str(message, "id");
            RSG.Utils.Promise<int> promise;
            if (id == null || !_publishes.TryGetValue(id, out promise)) return;
            _publishes.Remove(id);
            if (Successful(message)) promise.Resolve(int.Parse(id));
            else promise.Reject(new Exception("Faye: publish to " + Str(message, "channel") + " refused: " + Str(message, "error")));
        }

        void Trigger(string eventName)
        {
            if (onTrigger != null) onTrigger(eventName);
        }

        // ---- the socket (background tasks) ----

        async Task RunSocketAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var socket = new ClientWebSocket();
                try
                {
                    await socket.ConnectAsync(_uri, token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    socket.Dispose();
                    if (token.IsCancellationRequested) return;
                    _incoming.Enqueue(new Incoming { down = true });
                    await Delay(RetrySeconds, token).ConfigureAwait(false);
                    continue;
                }
                int connection = ++_connections;
                _link = new Link { socket = socket, connection = connection };
                _incoming.Enqueue(new Incoming { connection = connection, up = true });
                await ReceiveAsync(socket, connection, token).ConfigureAwait(false);
                _link = null;
                socket.Dispose();
                if (token.IsCancellationRequested) return;
                _incoming.Enqueue(new Incoming { connection = connection, down = true });
                await Delay(RetrySeconds, token).ConfigureAwait(false);
            }
        }

        async Task ReceiveAsync(ClientWebSocket socket, int connection, CancellationToken token)
        {
            var buffer = new byte[8192];
            var text = new List<byte>();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close) return;
                    for (int i = 0; i < result.Count; i++) text.Add(buffer[i]);
                    if (!result.EndOfMessage) continue;
                    _incoming.Enqueue(new Incoming { connection = connection, text = Encoding.UTF8.GetString(text.ToArray()) });
                    text.Clear();
                }
            }
            catch (Exception)
            {
                // A broken link ends the receive; the caller reports it down and connects again.
            }
        }

        async Task RunSendAsync(CancellationToken token)
        {
            try
            {
                while (await _outgoing.Reader.WaitToReadAsync(token).ConfigureAwait(false))
                {
                    Outgoing item;
                    while (_outgoing.Reader.TryRead(out item))
                    {
                        var link = _link;
                        var socket = link == null ? null : link.socket;
                        if (item.close)
                        {
                            if (socket != null && socket.State == WebSocketState.Open)
                            {
                                try
                                {
                                    using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                                    {
                                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "disconnect", timeout.Token).ConfigureAwait(false);
                                    }
                                }
                                catch (Exception) { }
                            }
                            _cts.Cancel();
                            return;
                        }
                        if (socket == null || socket.State != WebSocketState.Open || link.connection != item.connection) continue;
                        try
                        {
                            var bytes = Encoding.UTF8.GetBytes(item.text);
                            await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, token).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            // The receive side sees the broken link and reports it.
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        static async Task Delay(int seconds, CancellationToken token)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(seconds), token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
        }
    }
}
