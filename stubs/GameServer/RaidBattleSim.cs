// Stand-in of the game's battle server for the raids: the plainest co-op battle. The members of a
// room fight one enemy group together; each client only sends commands on /battle/{id}/command and
// draws what is pushed (BattleEventHandler): sync_all, player_ids, mode, next_auto_target, sally/wait
// answers and battle_finished on the player's battle channel; action and battle_result on
// /battle/{id}/info; battle_started on the room's channel once the owner starts. Each unit's turn
// comes round on its own timer: a party's units strike the target its player chose, a ghost's and
// the enemies' strike the first foe standing; a command or an ability (for its MP) acts at once. A
// member's party fights once the member has joined (battles/match_join); the owner's and the ghosts'
// from the start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    class RaidBattleSim : BattleSimBase
    {

        /// <summary>RAID_MODE: what battles/battle_mode answers for a raid.</summary>
        public const int RAID_MODE_STARTED = 0;
        public const int RAID_MODE_ENTERED = 1;
        public const int RAID_MODE_COMPLETED = 2;

        /// <summary>A member's party: party_index is its place (1 for the owner, then the members in order).</summary>
        public class Party
        {
            public Player Player;
            public bool Ghost;
            public int PartyIndex;
            public bool Joined;
            public int TargetIndex;
            internal List<Unit> Units = new List<Unit>();
        }

        public class Battle : Record
        {
            public int Id;
            public int OwnerId;
            public string MatchingChannel;
            public readonly List<Party> Parties = new List<Party>();
            internal readonly List<Unit> Enemies = new List<Unit>();
            public bool Started, Paused, Speed2x, Over, Won;
            internal Timer Timer;

            public Party PartyOf(int playerId)
            {
                return Parties.FirstOrDefault(p => !p.Ghost && p.Player.Id == playerId);
            }

            internal IEnumerable<Unit> Fighters
            {
                get { return Parties.Where(p => p.Joined).SelectMany(p => p.Units); }
            }

            internal override IEnumerable<Unit> EnemyUnits { get { return Enemies; } }
        }

        readonly Dictionary<int, Battle> _battles = new Dictionary<int, Battle>();

        public RaidBattleSim(StandInServer server) : base(server)
        {
        }

        /// <summary>
        /// A new raid battle: the members' parties (player, ghost, units in slot order) against the
        /// enemy group, numbered as the client numbers them (the n-th enemy is battle_index n).
        /// </summary>
        public Battle Open(int battleId, string matchingChannel, int ownerId, int groupCode, IEnumerable<Tuple<Player, bool, List<JsonObject>>> members)
        {
            var battle = new Battle { Id = battleId, OwnerId = ownerId, MatchingChannel = matchingChannel };
            foreach (var member in members)
            {
                var party = new Party {
                    Player = member.Item1,
                    Ghost = member.Item2,
                    PartyIndex = battle.Parties.Count + 1,
                    Joined = member.Item2 || member.Item1.Id == ownerId,
                };
                foreach (var unit in member.Item3)
                {
                    party.Units.Add(PlayerUnit(unit, 0));
                }
                battle.Parties.Add(party);
            }
            battle.Enemies.AddRange(EnemyUnits(groupCode, 0, 0, 0));
            foreach (var party in battle.Parties) party.TargetIndex = battle.Enemies[0].BattleIndex;
            Close(battleId);
            _battles[battleId] = battle;
            return battle;
        }

        public Battle Find(int battleId)
        {
            Battle battle;
            return _battles.TryGetValue(battleId, out battle) ? battle : null;
        }

        /// <summary>The battle ends for the server: its timer stops.</summary>
        public void Close(int battleId)
        {
            var battle = Find(battleId);
            if (battle == null) return;
            if (battle.Timer != null) battle.Timer.Dispose();
            battle.Over = true;
            _battles.Remove(battleId);
        }

        /// <summary>A member enters the battle that has started (battles/match_join): their party fights from now on.</summary>
        public void Join(Battle battle, Player player)
        {
            var party = battle.PartyOf(player.Id);
            if (party != null) party.Joined = true;
        }

        /// <summary>The owner retires: the battle is lost for everyone in it.</summary>
        public void Surrender(Battle battle)
        {
            var pushes = new List<KeyValuePair<string, JsonObject>>();
            End(battle, false, pushes);
            Push(pushes);
        }

        /// <summary>A publish seen by the realtime endpoint: a command of one of the raid battles.</summary>
        public void Published(string channel, JsonNode data)
        {
            var parts = channel.Split('/');
            int battleId;
            if (parts.Length != 4 || parts[1] != "battle" || parts[3] != "command" || !int.TryParse(parts[2], out battleId)) return;
            var command = data as JsonObject;
            if (command == null) return;
            var pushes = new List<KeyValuePair<string, JsonObject>>();
            lock (S.Sync)
            {
                var battle = Find(battleId);
                var party = battle == null ? null : battle.PartyOf(Int(command, "player_id"));
                if (party == null) return;
                Command(battle, party, command, pushes);
            }
            Push(pushes);
        }

        void Command(Battle battle, Party party, JsonObject command, List<KeyValuePair<string, JsonObject>> pushes)
        {
            var playerCh = party.Player.PlayerBattleCh;
            switch (Str(command, "command_type"))
            {
                case "sync_all":
                    pushes.Add(Info(playerCh, "sync_all", SyncAll(battle)));
                    break;
                case "sync_unit":
                    var synced = Units(battle).FirstOrDefault(u => u.Type == Int(command, "unit_type") && u.BattleIndex == Int(command, "battle_index"));
                    if (synced != null) pushes.Add(Info(playerCh, "sync_unit", UnitJson(synced)));
                    break;
                case "start":
                    if (party.Player.Id != battle.OwnerId || battle.Started) break;
                    battle.Started = true;
                    battle.Speed2x = Bool(command, "speed2x");
                    SetMode(battle, RAID_MODE_ENTERED);
                    pushes.Add(new KeyValuePair<string, JsonObject>(battle.MatchingChannel, new JsonObject { ["command_type"] = "battle_started" }));
                    battle.Timer = new Timer(_ => Tick(battle), null, TICK_MSEC, TICK_MSEC);
                    break;
                case "player_ids":
                    pushes.Add(Info(playerCh, "player_ids", new JsonArray(battle.Parties.Where(p => p.Joined).Select(p => (JsonNode)p.Player.Id).ToArray())));
                    break;
                case "mode":
                    pushes.Add(Info(playerCh, "mode", new JsonObject { ["mode"] = battle.Over ? RAID_MODE_COMPLETED : battle.Started ? RAID_MODE_ENTERED : RAID_MODE_STARTED }));
                    break;
                case "set_auto_target":
                    var target = Enemy(battle, Int(command, "target_index"));
                    if (target != null) party.TargetIndex = target.BattleIndex;
                    pushes.Add(Info(playerCh, "next_auto_target", new JsonObject { ["player_id"] = party.Player.Id, ["target_index"] = party.TargetIndex }));
                    break;
                case "battle_speed":
                    if (party.Player.Id == battle.OwnerId) battle.Speed2x = Bool(command, "speed2x");
                    break;
                case "pause":
                    if (party.Player.Id == battle.OwnerId) battle.Paused = Bool(command, "pause");
                    break;
                case "sally":
                    pushes.Add(Info(playerCh, "sally_accept", null));
                    break;
                case "wait":
                    pushes.Add(Info(playerCh, "wait_accept", null));
                    break;
                case "battle_command":
                    Act(battle, Own(party, Int(command, "battle_index")), "attack", "", Enemy(battle, Int(command, "enemy_index")), 1, pushes);
                    break;
                case "ability_enemy":
                    // enemy_index 0: every enemy standing.
                    Act(battle, Own(party, Int(command, "battle_index")), "ability", MasterName("active_ability_masters", Int(command, "ability_code")),
                        Int(command, "enemy_index") == 0 ? null : Enemy(battle, Int(command, "enemy_index")), 2, pushes, Int(command, "ability_code"));
                    break;
                case "ability_player":
                case "battle_item":
                    var item = Str(command, "command_type") == "battle_item";
                    Recover(battle, Own(party, Int(command, "battle_index")), Int(command, "target_index"), item ? "item" : "ability",
                        item ? MasterName("item_masters", Int(command, "item_code")) : MasterName("active_ability_masters", Int(command, "ability_code")), pushes,
                        item ? 0 : Int(command, "ability_code"));
                    break;
                case "force_win":
                    if (party.Player.Id != battle.OwnerId) break;
                    foreach (var enemy in battle.Enemies) enemy.Hp = 0;
                    End(battle, true, pushes);
                    break;
            }
        }

        /// <summary>One step of the battle clock: every fighting unit whose turn has come acts.</summary>
        void Tick(Battle battle)
        {
            var pushes = new List<KeyValuePair<string, JsonObject>>();
            lock (S.Sync)
            {
                if (battle.Over || battle.Paused) return;
                var step = battle.Speed2x ? TICK_MSEC * 2 : TICK_MSEC;
                battle.ElapsedMsec += step;
                foreach (var party in battle.Parties.Where(p => p.Joined))
                {
                    foreach (var unit in party.Units.Where(u => u.Alive))
                    {
                        unit.UntilNextTurn -= step;
                        if (unit.UntilNextTurn <= 0 && !battle.Over) Act(battle, unit, "attack", "", Enemy(battle, party.TargetIndex), 1, pushes);
                    }
                }
                foreach (var enemy in battle.Enemies.Where(u => u.Alive))
                {
                    enemy.UntilNextTurn -= step;
                    if (enemy.UntilNextTurn <= 0 && !battle.Over) Act(battle, enemy, "attack", "", battle.Fighters.FirstOrDefault(u => u.Alive), 1, pushes);
                }
            }
            Push(pushes);
        }

        /// <summary>
        /// An attack or an ability of actor on target (null: every foe standing); the strength is
        /// the actor's offence times power less half the target's defence, at least 1. An ability
        /// costs its MP.
        /// </summary>
        void Act(Battle battle, Unit actor, string action, string name, Unit target, int power, List<KeyValuePair<string, JsonObject>> pushes, int abilityCode = 0)
        {
            if (battle.Over || !battle.Started || actor == null || !actor.Alive) return;
            var foes = actor.Type == UNIT_TYPE_PLAYER ? battle.Enemies : battle.Fighters.ToList();
            if (target != null && !target.Alive) target = null;
            var targets = target != null ? new List<Unit> { target } : foes.Where(u => u.Alive).ToList();
            if (action == "attack" && target == null) targets = targets.Take(1).ToList();
            if (targets.Count == 0 || (abilityCode != 0 && !PayMp(actor, abilityCode, PlayerCh(battle, actor), pushes))) return;

            var targetJsons = new JsonArray();
            foreach (var t in targets)
            {
                var damage = Math.Min(t.Hp, Math.Max(1, actor.Offence * power - t.Defence / 2));
                t.Hp -= damage;
                Count(actor.Type == UNIT_TYPE_PLAYER ? battle.Give : battle.Take, actor.Type == UNIT_TYPE_PLAYER ? battle.GiveCount : battle.TakeCount,
                    actor.Type == UNIT_TYPE_PLAYER ? actor.Id : t.Id, damage);
                var json = UnitJson(t);
                json["effect_info"] = new JsonObject { ["hp_value"] = new JsonArray(damage), ["hp_type"] = TYPE_MINUS, ["name"] = name };
                targetJsons.Add(json);
            }
            actor.UntilNextTurn = actor.AtbTotal;
            pushes.Add(Info(BattleCh(battle), "action", new JsonObject {
                ["action"] = new JsonObject { ["action"] = action, ["name"] = name, ["magic_flg"] = false, ["stance"] = false },
                ["actor"] = UnitJson(actor),
                ["targets"] = targetJsons,
            }));
            if (foes.All(u => !u.Alive)) End(battle, actor.Type == UNIT_TYPE_PLAYER, pushes);
        }

        /// <summary>A recovery by actor (an ability, for its MP, or an item) of one of its party's units (target_index 0: all of them).</summary>
        void Recover(Battle battle, Unit actor, int targetIndex, string action, string name, List<KeyValuePair<string, JsonObject>> pushes, int abilityCode)
        {
            if (battle.Over || !battle.Started || actor == null || !actor.Alive || !PayMp(actor, abilityCode, PlayerCh(battle, actor), pushes)) return;
            var targets = battle.Fighters.Where(u => u.Alive && (targetIndex == 0 || u.BattleIndex == targetIndex)).ToList();
            var targetJsons = new JsonArray();
            foreach (var t in targets)
            {
                var heal = Math.Min(t.MaxHp / 4 + 1, t.MaxHp - t.Hp);
                t.Hp += heal;
                Count(battle.Heal, battle.HealCount, actor.Id, heal);
                var json = UnitJson(t);
                json["effect_info"] = new JsonObject { ["hp_value"] = new JsonArray(heal), ["hp_type"] = TYPE_PLUS, ["name"] = name };
                targetJsons.Add(json);
            }
            pushes.Add(Info(BattleCh(battle), "action", new JsonObject {
                ["action"] = new JsonObject { ["action"] = action, ["name"] = name, ["magic_flg"] = true, ["stance"] = false },
                ["actor"] = UnitJson(actor),
                ["targets"] = targetJsons,
            }));
        }

        /// <summary>The enemies or the fighters have fallen (or the owner retired): the result goes out on the battle channel, the finish on the players'.</summary>
        void End(Battle battle, bool won, List<KeyValuePair<string, JsonObject>> pushes)
        {
            if (battle.Over) return;
            battle.Over = true;
            battle.Won = won;
            if (battle.Timer != null) battle.Timer.Change(Timeout.Infinite, Timeout.Infinite);
            SetMode(battle, RAID_MODE_COMPLETED);
            pushes.Add(Info(BattleCh(battle), "battle_result", new JsonObject { ["won"] = won }));
            foreach (var party in battle.Parties.Where(p => !p.Ghost && p.Joined))
            {
                pushes.Add(Info(party.Player.PlayerBattleCh, "battle_finished", null));
            }
        }

        /// <summary>Every member's Data["battle"] (what battles/battle_mode answers) takes the mode.</summary>
        void SetMode(Battle battle, int mode)
        {
            foreach (var party in battle.Parties.Where(p => !p.Ghost))
            {
                var started = party.Player.Data["battle"] as JsonObject;
                if (started != null && started["id"] != null && (int)started["id"] == battle.Id) started["mode"] = mode;
            }
        }

        JsonArray SyncAll(Battle battle)
        {
            var details = new JsonArray();
            foreach (var party in battle.Parties)
            {
                details.Add(new JsonObject {
                    ["player_id"] = party.Player.Id,
                    ["party_index"] = party.PartyIndex,
                    ["target_index"] = party.TargetIndex,
                    ["party_type"] = "player",
                    ["name"] = party.Player.Name,
                    ["waiting"] = !party.Joined,
                    ["knockback"] = false,
                    ["in_out_status"] = 0,
                    ["units"] = new JsonArray(party.Units.Select(u => (JsonNode)UnitJson(u)).ToArray()),
                });
            }
            details.Add(new JsonObject {
                ["player_id"] = 0,
                ["party_index"] = 0,
                ["party_type"] = "enemy",
                ["units"] = new JsonArray(battle.Enemies.Select(u => (JsonNode)UnitJson(u)).ToArray()),
            });
            return details;
        }

        static IEnumerable<Unit> Units(Battle battle)
        {
            return battle.Parties.SelectMany(p => p.Units).Concat(battle.Enemies);
        }

        static string BattleCh(Battle battle)
        {
            return "/battle/" + battle.Id + "/info";
        }

        /// <summary>The battle channel of the player whose party the unit is in.</summary>
        static string PlayerCh(Battle battle, Unit unit)
        {
            return battle.Parties.First(p => p.Units.Contains(unit)).Player.PlayerBattleCh;
        }

        static Unit Own(Party party, int battleIndex)
        {
            return party.Units.FirstOrDefault(u => u.BattleIndex == battleIndex);
        }

        /// <summary>The enemy of that index if it stands, else the first enemy standing.</summary>
        static Unit Enemy(Battle battle, int battleIndex)
        {
            var enemies = battle.Enemies.Where(u => u.Alive).ToList();
            return enemies.FirstOrDefault(u => u.BattleIndex == battleIndex) ?? enemies.FirstOrDefault();
        }
    }
}
