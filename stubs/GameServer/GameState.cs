// Stand-in of the game's servers: what they keep. The masters, the players and their users come from
// the JSON files in data/ when the stand-in starts and then live in memory, so a later call reads back
// what an earlier one changed (a saved garden, received AP, a new name, a created player). Every
// change happens under Sync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>A login identity: the device's uuid, its session-less client id and its player, once made.</summary>
    public class User
    {
        public int Id;
        public string Uuid;
        /// <summary>0 until the player is created.</summary>
        public int PlayerId;
        public string ClientId;
        public string TransferCode;
        public string TransferPassword;
    }

    public class GameState
    {
        public readonly object Sync = new object();

        /// <summary>server.json: the access point's answer (status, message, assets_version).</summary>
        public JsonObject Settings { get; private set; }
        /// <summary>masters.json: the game info at the root and every master list.</summary>
        public JsonObject Masters { get; private set; }
        /// <summary>new_player.json: what a newly created player starts with.</summary>
        public JsonObject NewPlayer { get; private set; }
        /// <summary>stories.json: the game-start story and the tutorials by kind.</summary>
        public JsonObject Stories { get; private set; }

        /// <summary>How far the server's clock (the time login hands out, the accesses, the login
        /// bonuses' day) runs ahead of this machine's; a test moves it to just before a reset hour.</summary>
        public TimeSpan ClockShift;

        public DateTimeOffset Now { get { return DateTimeOffset.Now + ClockShift; } }

        public readonly List<User> Users = new List<User>();
        public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
        readonly Dictionary<string, int> _sessions = new Dictionary<string, int>();
        readonly List<JsonObject> _messages = new List<JsonObject>();

        int _nextUserId = 1;
        int _nextPlayerId = 1;
        int _nextUnitId = 1;
        int _nextItemId = 1;
        int _nextMessageId = 1;
        int _nextBattleId = 1;

        public static GameState Load(string dataDir)
        {
            var state = new GameState();
            state.Settings = ReadObject(dataDir, "server.json");
            state.Masters = ReadObject(dataDir, "masters.json");
            state.NewPlayer = ReadObject(dataDir, "new_player.json");
            state.Stories = ReadObject(dataDir, "stories.json");

            var players = ReadObject(dataDir, "players.json");
            foreach (JsonObject data in players["players"].AsArray())
            {
                var player = new Player(data.DeepClone().AsObject());
                state.Players.Add(player.Id, player);
                state._nextPlayerId = Math.Max(state._nextPlayerId, player.Id + 1);
                foreach (var unit in player.Units)
                {
                    state._nextUnitId = Math.Max(state._nextUnitId, (int)unit["id"] + 1);
                }
                foreach (var item in player.Items)
                {
                    state._nextItemId = Math.Max(state._nextItemId, (int)item["id"] + 1);
                }
            }
            foreach (JsonObject data in players["users"].AsArray())
            {
                var user = new User {
                    Id = (int)data["id"],
                    Uuid = (string)data["uuid"],
                    PlayerId = data["player_id"] == null ? 0 : (int)data["player_id"],
                };
                if (user.PlayerId != 0) user.ClientId = NewToken(16);
                state.Users.Add(user);
                state._nextUserId = Math.Max(state._nextUserId, user.Id + 1);
            }
            return state;
        }

        static JsonObject ReadObject(string dataDir, string name)
        {
            var path = Path.Combine(dataDir, name);
            return JsonNode.Parse(File.ReadAllText(path), null, new System.Text.Json.JsonDocumentOptions {
                CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
            }).AsObject();
        }

        public static string NewToken(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        // ---- users and sessions

        /// <summary>The user of this uuid, made (without a player) when the uuid is new.</summary>
        public User FindOrAddUser(string uuid)
        {
            var user = Users.FirstOrDefault(u => u.Uuid == uuid);
            if (user == null)
            {
                user = new User { Id = _nextUserId++, Uuid = uuid };
                Users.Add(user);
            }
            return user;
        }

        public User FindUser(int id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public string NewSession(User user)
        {
            var token = NewToken(20);
            _sessions[token] = user.Id;
            return token;
        }

        public User SessionUser(string token)
        {
            int userId;
            if (token == null || !_sessions.TryGetValue(token, out userId)) return null;
            return FindUser(userId);
        }

        // ---- players

        public Player PlayerOf(User user)
        {
            Player player;
            if (user == null || user.PlayerId == 0 || !Players.TryGetValue(user.PlayerId, out player)) return null;
            return player;
        }

        /// <summary>
        /// Makes the user's player from new_player.json under the given name: fresh ids for the
        /// player, its units (party slots follow them) and its items.
        /// </summary>
        public Player CreatePlayer(User user, string name, int osType)
        {
            var data = NewPlayer.DeepClone().AsObject();
            var id = _nextPlayerId++;
            var profile = data["player"].AsObject();
            profile["id"] = id;
            profile["display_id"] = (100000000 + id).ToString();
            profile["name"] = name;
            profile["os_type"] = osType;

            var unitIds = new Dictionary<int, int>();
            foreach (JsonObject unit in data["units"].AsArray())
            {
                var newId = _nextUnitId++;
                unitIds[(int)unit["id"]] = newId;
                unit["id"] = newId;
                unit["battle_index"] = newId;
                unit["player_id"] = id;
            }
            foreach (JsonObject party in data["parties"].AsArray())
            {
                foreach (JsonObject slot in party["party_units"].AsArray())
                {
                    var unitId = (int)slot["unit_id"];
                    slot["unit_id"] = unitId == 0 ? 0 : unitIds[unitId];
                }
            }
            foreach (JsonObject item in data["items"].AsArray())
            {
                item["id"] = _nextItemId++;
            }

            var player = new Player(data);
            Players.Add(id, player);
            user.PlayerId = id;
            user.ClientId = NewToken(16);
            return player;
        }

        public int NewItemId()
        {
            return _nextItemId++;
        }

        public int NewUnitId()
        {
            return _nextUnitId++;
        }

        public int NewBattleId()
        {
            return _nextBattleId++;
        }

        // ---- chat

        public JsonObject AddMessage(JsonObject message)
        {
            message["id"] = _nextMessageId++;
            _messages.Add(message);
            return message;
        }

        /// <summary>The latest messages of a kind (oldest first), as the chat lists show them.</summary>
        public List<JsonObject> Messages(Func<JsonObject, bool> filter, int count = 50)
        {
            var list = _messages.Where(filter).ToList();
            return list.Skip(Math.Max(0, list.Count - count)).ToList();
        }

        // ---- masters

        public JsonArray MasterList(string key)
        {
            return Masters[key].AsArray();
        }

        public JsonObject MasterRow(string key, int code, string codeKey = "code")
        {
            return MasterList(key).Select(n => n.AsObject()).FirstOrDefault(row => row[codeKey] != null && (int)row[codeKey] == code);
        }
    }

    /// <summary>
    /// One player's state as one JSON object with the sections "player" (the flat profile), "badge",
    /// "configs", "unlocked_tutorials", "units", "parties", "items", "garden", "presents",
    /// "received_presents", "areas" and "regions".
    /// </summary>
    public class Player
    {
        public readonly JsonObject Data;

        public Player(JsonObject data)
        {
            Data = data;
            foreach (var key in new[] { "units", "parties", "items", "presents", "received_presents", "areas", "regions" })
            {
                if (Data[key] == null) Data[key] = new JsonArray();
            }
            foreach (var key in new[] { "badge", "configs", "unlocked_tutorials" })
            {
                if (Data[key] == null) Data[key] = new JsonObject();
            }
            if (Data["garden"] == null) Data["garden"] = new JsonObject { ["ap"] = 0, ["garden_objects"] = new JsonArray() };
        }

        public JsonObject Profile { get { return Data["player"].AsObject(); } }
        public int Id { get { return (int)Profile["id"]; } }
        public string Name { get { return (string)Profile["name"]; } }
        public JsonObject Garden { get { return Data["garden"].AsObject(); } }
        public JsonObject Configs { get { return Data["configs"].AsObject(); } }
        public JsonObject Badge { get { return Data["badge"].AsObject(); } }
        public JsonObject UnlockedTutorials { get { return Data["unlocked_tutorials"].AsObject(); } }

        public IEnumerable<JsonObject> Units { get { return Data["units"].AsArray().Select(n => n.AsObject()); } }
        public IEnumerable<JsonObject> Items { get { return Data["items"].AsArray().Select(n => n.AsObject()); } }
        public IEnumerable<JsonObject> Parties { get { return Data["parties"].AsArray().Select(n => n.AsObject()); } }
        public JsonArray Presents { get { return Data["presents"].AsArray(); } }
        public JsonArray ReceivedPresents { get { return Data["received_presents"].AsArray(); } }

        public string PlayerCh { get { return "/players/" + Id; } }
        public string PlayerBattleCh { get { return "/players/" + Id + "/battle"; } }
        public string PlayerPrivateChatCh { get { return "/players/" + Id + "/private_chat"; } }

        public int GetInt(string key)
        {
            var value = Profile[key];
            return value == null ? 0 : (int)value;
        }

        public void SetInt(string key, int value)
        {
            Profile[key] = value;
        }

        public JsonObject Unit(int id)
        {
            return Units.FirstOrDefault(u => (int)u["id"] == id);
        }

        public JsonObject Item(int itemCode)
        {
            return Items.FirstOrDefault(i => (int)i["item_code"] == itemCode);
        }

        /// <summary>The units of the garden's parties (kind 0), as the client shows them in the garden.</summary>
        public List<JsonObject> GardenUnits()
        {
            var ids = Parties.Where(p => (int)p["kind"] == 0)
                .SelectMany(p => p["party_units"].AsArray().Select(s => (int)s["unit_id"]))
                .Where(id => id != 0)
                .Distinct();
            var units = ids.Select(Unit).Where(u => u != null).ToList();
            if (units.Count == 0) units.AddRange(Units.Take(1));
            return units;
        }
    }
}
