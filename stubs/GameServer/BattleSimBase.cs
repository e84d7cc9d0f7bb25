// Stand-in of the game's battle server: what its solo battles (BattleSim) and its raids
// (RaidBattleSim) share: the units, made from the player's units and from an enemy group's masters,
// as the client reads them, and the pushes and the command fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    abstract class BattleSimBase
    {
        protected const int UNIT_TYPE_PLAYER = 1;
        protected const int UNIT_TYPE_ENEMY = 2;
        /// <summary>BattleVO.TYPE_PLUS / TYPE_MINUS: how a value changes a unit.</summary>
        protected const int TYPE_PLUS = 1;
        protected const int TYPE_MINUS = 2;
        protected const int PLAYER_ATB_MSEC = 2500;
        protected const int TICK_MSEC = 100;

        internal class Unit
        {
            public int Type;
            public int Id;
            public int BattleIndex;
            public int PartyIndex;
            public string Name;
            public int Hp, MaxHp, Mp, MaxMp;
            public int Offence, Defence;
            public int AtbTotal;
            public int UntilNextTurn;
            public int Pos;
            public bool Alive { get { return Hp > 0; } }
        }

        /// <summary>
        /// What a battle keeps for its result (battles/finish): its clock, the enemies it has, and
        /// the damage each unit gave, took and healed.
        /// </summary>
        public abstract class Record
        {
            public int ElapsedMsec;
            public readonly Dictionary<int, int> Give = new Dictionary<int, int>(), GiveCount = new Dictionary<int, int>();
            public readonly Dictionary<int, int> Take = new Dictionary<int, int>(), TakeCount = new Dictionary<int, int>();
            public readonly Dictionary<int, int> Heal = new Dictionary<int, int>(), HealCount = new Dictionary<int, int>();

            internal abstract IEnumerable<Unit> EnemyUnits { get; }

            public int DefeatCount { get { return EnemyUnits.Count(u => !u.Alive); } }
        }

        protected readonly StandInServer _server;

        protected GameState S { get { return _server.State; } }

        protected BattleSimBase(StandInServer server)
        {
            _server = server;
        }

        /// <summary>A player's unit (units.json row) as it enters a battle, at full HP and MP.</summary>
        internal static Unit PlayerUnit(JsonObject unit, int partyIndex)
        {
            return new Unit {
                Type = UNIT_TYPE_PLAYER,
                Id = (int)unit["id"],
                BattleIndex = unit["battle_index"] == null ? (int)unit["id"] : (int)unit["battle_index"],
                PartyIndex = partyIndex,
                Name = (string)unit["name"],
                Hp = IntOf(unit, "max_hp", 100),
                MaxHp = IntOf(unit, "max_hp", 100),
                Mp = IntOf(unit, "max_mp", 0),
                MaxMp = IntOf(unit, "max_mp", 0),
                Offence = IntOf(unit, "total_physical_offence", 10),
                Defence = IntOf(unit, "total_physical_defence", 0),
                AtbTotal = PLAYER_ATB_MSEC,
                UntilNextTurn = PLAYER_ATB_MSEC,
            };
        }

        /// <summary>
        /// The enemies of a group, at its level unless one is given: the n-th is battle_index
        /// indexBase + n and stands at pos posBase + n.
        /// </summary>
        internal List<Unit> EnemyUnits(int groupCode, int level, int indexBase, int posBase)
        {
            var group = S.MasterRow("enemy_group_masters", groupCode);
            var speed = IntOf(group, "base_speed_msec", 3000);
            if (level <= 0) level = IntOf(group, "level", 1);
            var units = new List<Unit>();
            foreach (var code in group["enemy_unit_codes"].AsArray().Select(n => (int)n))
            {
                var master = S.MasterRow("enemy_unit_masters", code);
                var power = master["attacks"].AsObject().Select(a => IntOf(a.Value.AsObject(), "power", 10)).DefaultIfEmpty(10).Max();
                units.Add(new Unit {
                    Type = UNIT_TYPE_ENEMY,
                    Id = code,
                    BattleIndex = indexBase + units.Count + 1,
                    Name = (string)master["name"],
                    Hp = IntOf(master, "max_hp", 100),
                    MaxHp = IntOf(master, "max_hp", 100),
                    Offence = power + level * 5,
                    AtbTotal = speed,
                    UntilNextTurn = speed + IntOf(group, "init_delay_msec", 0),
                    Pos = posBase + units.Count + 1,
                });
            }
            return units;
        }

        /// <summary>What a finished battle's result reads (battles/finish): the damage each unit gave, took and healed.</summary>
        public static JsonObject Achievement(Record battle)
        {
            return new JsonObject {
                ["give"] = Dict(battle.Give), ["give-count"] = Dict(battle.GiveCount),
                ["take"] = Dict(battle.Take), ["take-count"] = Dict(battle.TakeCount),
                ["heal"] = Dict(battle.Heal), ["heal-count"] = Dict(battle.HealCount),
            };
        }

        static JsonObject Dict(Dictionary<int, int> values)
        {
            var obj = new JsonObject();
            foreach (var pair in values) obj[pair.Key.ToString()] = pair.Value;
            return obj;
        }

        /// <summary>Damage (or healing) of a unit counted into a battle's record.</summary>
        protected static void Count(Dictionary<int, int> sums, Dictionary<int, int> counts, int unitId, int value)
        {
            int sum, count;
            sums.TryGetValue(unitId, out sum);
            counts.TryGetValue(unitId, out count);
            sums[unitId] = sum + value;
            counts[unitId] = count + 1;
        }

        /// <summary>
        /// An ability's MP (active_ability_masters mp, the cost the client's ActiveAbilityVO reads)
        /// paid by its actor; an actor short of it is refused on its player's channel (failed).
        /// </summary>
        protected bool PayMp(Unit actor, int abilityCode, string playerCh, List<KeyValuePair<string, JsonObject>> pushes)
        {
            var mp = IntOf(S.MasterRow("active_ability_masters", abilityCode), "mp", 0);
            if (actor.Mp >= mp)
            {
                actor.Mp -= mp;
                return true;
            }
            pushes.Add(Info(playerCh, "failed", new JsonObject { ["actor"] = UnitJson(actor), ["rejected_cmd"] = "ability", ["message"] = "MPが足りません。" }));
            return false;
        }

        internal static JsonObject UnitJson(Unit unit)
        {
            return new JsonObject {
                ["unit_type"] = unit.Type,
                ["id"] = unit.Id,
                ["battle_index"] = unit.BattleIndex,
                ["party_index"] = unit.PartyIndex,
                ["real_hp"] = unit.Hp,
                ["max_hp"] = unit.MaxHp,
                ["real_mp"] = unit.Mp,
                ["max_mp"] = unit.MaxMp,
                ["real_barrier_hp"] = 0,
                ["max_barrier_hp"] = 0,
                ["sp"] = 0,
                ["until_next_turn"] = Math.Max(0, unit.UntilNextTurn),
                ["atb_total_msec"] = unit.AtbTotal,
                ["pos"] = unit.Type == UNIT_TYPE_ENEMY ? unit.Pos : 0,
                ["buffs"] = new JsonArray(),
                ["ability_info"] = new JsonArray(),
            };
        }

        protected static KeyValuePair<string, JsonObject> Info(string channel, string infoType, JsonNode info)
        {
            return new KeyValuePair<string, JsonObject>(channel, new JsonObject { ["info_type"] = infoType, ["info"] = info });
        }

        protected void Push(List<KeyValuePair<string, JsonObject>> pushes)
        {
            foreach (var push in pushes) _server.Realtime.Publish(push.Key, push.Value);
        }

        protected string MasterName(string key, int code)
        {
            var master = S.MasterRow(key, code);
            return master == null || master["name"] == null ? "" : (string)master["name"];
        }

        protected static int IntOf(JsonObject row, string key, int fallback)
        {
            return row == null || row[key] == null ? fallback : (int)row[key];
        }

        protected static int Int(JsonObject message, string key)
        {
            var value = message[key];
            if (value == null) return 0;
            int parsed;
            return int.TryParse(value.ToString(), out parsed) ? parsed : 0;
        }

        protected static bool Bool(JsonObject message, string key)
        {
            var value = message[key];
            return value != null && (value.ToString() == "true" || value.ToString() == "True" || value.ToString() == "1");
        }

        protected static string Str(JsonObject message, string key)
        {
            var value = message[key];
            return value == null ? null : value.ToString();
        }
    }
}
