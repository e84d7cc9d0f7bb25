// Stand-in of the game's battle server: the plainest solo battle. The client only sends commands on
// /battle/{id}/command and draws what is pushed (BattleEventHandler): sync_all, next_auto_target,
// player_ids, mode, sally/wait answers and battle_finished on the player's battle channel; action,
// battle_result on /battle/{id}/info. Each unit's turn comes round on its own timer (atb_total_msec);
// the player's units strike the target the player chose (else the first enemy standing), the
// enemies strike the first player's unit standing; a command or an ability (for its MP) acts at once.
// The battle is won when the enemies' HP is gone and lost when the player's is, and battles/finish
// reads the outcome back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    class BattleSim : BattleSimBase
    {
        /// <summary>BattleVO.BATTLE_MODE_*: the mode a battle start stores and battles/battle_mode answers.</summary>
        public const int BATTLE_MODE_IN_BATTLE = 1;
        public const int BATTLE_MODE_FINISHED = 10;

        public class Battle : Record
        {
            public int Id;
            public Player Player;
            internal List<Unit> Units = new List<Unit>();
            public bool Started, Paused, Speed2x, Ai, Over, Won;
            public int TargetIndex;
            internal Timer Timer;

            internal override IEnumerable<Unit> EnemyUnits { get { return Units.Where(u => u.Type == UNIT_TYPE_ENEMY); } }
            public bool NoneFell { get { return Units.Where(u => u.Type == UNIT_TYPE_PLAYER).All(u => u.Alive); } }
            public IEnumerable<int> UnitIds { get { return Units.Where(u => u.Type == UNIT_TYPE_PLAYER).Select(u => u.Id); } }
            /// <summary>The player's units, with the HP and MP they have left.</summary>
            internal IEnumerable<Unit> UnitsLeft { get { return Units.Where(u => u.Type == UNIT_TYPE_PLAYER); } }
        }

        readonly Dictionary<int, Battle> _battles = new Dictionary<int, Battle>();

        public BattleSim(StandInServer server) : base(server)
        {
        }

        /// <summary>
        /// A new battle of the player: the units of the parties they entered with (party_kind,
        /// party_indexes of Data["entered"]) against the enemies of the groups, in the order the
        /// client numbers them (group i's n-th enemy is battle_index n + 10 i).
        /// </summary>
        public Battle Open(int battleId, Player player, IEnumerable<int> enemyGroupCodes, int enemyLevel = 0)
        {
            var battle = new Battle { Id = battleId, Player = player };
            var entered = player.Data["entered"] as JsonObject;
            var kind = entered == null ? 0 : (int)entered["party_kind"];
            var indexes = entered == null ? new List<int>() : entered["party_indexes"].AsArray().Select(n => (int)n).ToList();
            var partyIndex = 1;
            foreach (var index in indexes)
            {
                var party = player.Parties.FirstOrDefault(p => (int)p["kind"] == kind && (int)p["index"] == index);
                if (party == null) continue;
                foreach (var slot in party["party_units"].AsArray().OrderBy(s => (int)s["unit_index"]))
                {
                    var unit = player.Unit((int)slot["unit_id"]);
                    if (unit == null) continue;
                    battle.Units.Add(PlayerUnit(unit, partyIndex));
                }
                partyIndex++;
            }
            var groupIndex = 0;
            foreach (var groupCode in enemyGroupCodes)
            {
                battle.Units.AddRange(EnemyUnits(groupCode, enemyLevel, groupIndex * 10, battle.Units.Count(u => u.Type == UNIT_TYPE_ENEMY)));
                groupIndex++;
            }
            battle.TargetIndex = battle.Units.Where(u => u.Type == UNIT_TYPE_ENEMY).Select(u => u.BattleIndex).FirstOrDefault();
            Close(battleId);
            _battles[battleId] = battle;
            return battle;
        }

        /// <summary>
        /// The battle a start call (enemy_pop_solo, a speed run's enter …) set as the player's
        /// Data["battle"], opened at its first command; none once it is finished.
        /// </summary>
        Battle OpenStarted(int battleId)
        {
            foreach (var player in S.Players.Values)
            {
                var started = player.Data["battle"] as JsonObject;
                if (started == null || (int)started["id"] != battleId) continue;
                // A raid's battle is RaidBattleSim's.
                if (started["raid_code"] != null || (int)started["mode"] == BATTLE_MODE_FINISHED || started["enemy_group_codes"] == null) return null;
                var battle = Open(battleId, player, started["enemy_group_codes"].AsArray().Select(n => (int)n).ToList());
                // A guild hunt's boss fights with the HP it has left.
                var boss = battle.Units.FirstOrDefault(u => u.Type == UNIT_TYPE_ENEMY);
                if (started["enemy_hp"] != null && boss != null) boss.Hp = Math.Min(boss.MaxHp, (int)started["enemy_hp"]);
                // In a tower the units fight on with the HP and MP they kept there.
                var area = started["area_code"] == null ? null : S.MasterRow("area_masters", (int)started["area_code"]);
                var region = area == null ? null : S.MasterRow("region_masters", (int)area["region_code"]);
                var tower = region == null || region["tower_code"] == null || player.Data["towers"] == null ? null
                    : player.Data["towers"].AsArray().Select(n => n.AsObject()).FirstOrDefault(t => (int)t["tower_code"] == (int)region["tower_code"]);
                foreach (JsonObject towerUnit in tower == null ? new JsonArray() : tower["units"].AsArray())
                {
                    var unit = battle.Units.FirstOrDefault(u => u.Type == UNIT_TYPE_PLAYER && u.Id == (int)towerUnit["unit_id"]);
                    if (unit == null) continue;
                    unit.Hp = Math.Min(unit.MaxHp, (int)towerUnit["hp"]);
                    unit.Mp = Math.Min(unit.MaxMp, IntOf(towerUnit, "mp", unit.MaxMp));
                }
                return battle;
            }
            return null;
        }

        public Battle Find(int battleId)
        {
            Battle battle;
            return _battles.TryGetValue(battleId, out battle) ? battle : null;
        }

        /// <summary>The battle ends for the server (surrender, finish): its timer stops.</summary>
        public void Close(int battleId)
        {
            var battle = Find(battleId);
            if (battle == null) return;
            if (battle.Timer != null) battle.Timer.Dispose();
            battle.Over = true;
            _battles.Remove(battleId);
        }

        /// <summary>A publish seen by the realtime endpoint: a command of one of the battles.</summary>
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
                var battle = Find(battleId) ?? OpenStarted(battleId);
                if (battle == null) return;
                Command(battle, command, pushes);
            }
            Push(pushes);
        }

        void Command(Battle battle, JsonObject command, List<KeyValuePair<string, JsonObject>> pushes)
        {
            var playerCh = battle.Player.PlayerBattleCh;
            switch (Str(command, "command_type"))
            {
                case "sync_all":
                    pushes.Add(Info(playerCh, "sync_all", SyncAll(battle)));
                    break;
                case "sync_unit":
                    var synced = battle.Units.FirstOrDefault(u => u.Type == Int(command, "unit_type") && u.BattleIndex == Int(command, "battle_index"));
                    if (synced != null) pushes.Add(Info(playerCh, "sync_unit", UnitJson(synced)));
                    break;
                case "start":
                    battle.Speed2x = Bool(command, "speed2x");
                    if (!battle.Started)
                    {
                        battle.Started = true;
                        battle.Player.Data["battle"]["mode"] = BATTLE_MODE_IN_BATTLE;
                        battle.Timer = new Timer(_ => Tick(battle), null, TICK_MSEC, TICK_MSEC);
                    }
                    break;
                case "player_ids":
                    pushes.Add(Info(playerCh, "player_ids", new JsonArray(battle.Player.Id)));
                    break;
                case "mode":
                    pushes.Add(Info(playerCh, "mode", new JsonObject { ["mode"] = battle.Over ? BATTLE_MODE_FINISHED : battle.Started ? BATTLE_MODE_IN_BATTLE : 0 }));
                    break;
                case "set_auto_target":
                    var target = Enemy(battle, Int(command, "target_index"));
                    if (target != null) battle.TargetIndex = target.BattleIndex;
                    pushes.Add(Info(playerCh, "next_auto_target", new JsonObject { ["player_id"] = battle.Player.Id, ["target_index"] = battle.TargetIndex }));
                    break;
                case "battle_speed":
                    battle.Speed2x = Bool(command, "speed2x");
                    break;
                case "pause":
                    battle.Paused = Bool(command, "pause");
                    break;
                case "set_ai":
                case "unset_ai":
                    battle.Ai = Str(command, "command_type") == "set_ai";
                    break;
                case "sally":
                    pushes.Add(Info(playerCh, "sally_accept", null));
                    break;
                case "wait":
                    pushes.Add(Info(playerCh, "wait_accept", null));
                    break;
                case "battle_command":
                    Act(battle, Own(battle, Int(command, "battle_index")), "attack", "", Enemy(battle, Int(command, "enemy_index")), 1, pushes);
                    break;
                case "ability_enemy":
                    // enemy_index 0: every enemy standing.
                    var ability = MasterName("active_ability_masters", Int(command, "ability_code"));
                    Act(battle, Own(battle, Int(command, "battle_index")), "ability", ability, Int(command, "enemy_index") == 0 ? null : Enemy(battle, Int(command, "enemy_index")), 2, pushes,
                        Int(command, "ability_code"));
                    break;
                case "ability_player":
                case "battle_item":
                    Recover(battle, Own(battle, Int(command, "battle_index")), Int(command, "target_index"), Str(command, "command_type") == "battle_item" ? "item" : "ability",
                        Str(command, "command_type") == "battle_item" ? MasterName("item_masters", Int(command, "item_code")) : MasterName("active_ability_masters", Int(command, "ability_code")), pushes,
                        Str(command, "command_type") == "battle_item" ? 0 : Int(command, "ability_code"));
                    break;
                case "force_win":
                    foreach (var enemy in battle.Units.Where(u => u.Type == UNIT_TYPE_ENEMY)) enemy.Hp = 0;
                    End(battle, pushes);
                    break;
            }
        }

        /// <summary>One step of the battle clock: every unit whose turn has come acts.</summary>
        void Tick(Battle battle)
        {
            var pushes = new List<KeyValuePair<string, JsonObject>>();
            lock (S.Sync)
            {
                if (battle.Over || battle.Paused) return;
                var step = battle.Speed2x ? TICK_MSEC * 2 : TICK_MSEC;
                battle.ElapsedMsec += step;
                foreach (var unit in battle.Units.Where(u => u.Alive).ToList())
                {
                    if (battle.Over) break;
                    unit.UntilNextTurn -= step;
                    if (unit.UntilNextTurn > 0) continue;
                    if (unit.Type == UNIT_TYPE_PLAYER)
                    {
                        Act(battle, unit, "attack", "", Enemy(battle, battle.TargetIndex), 1, pushes);
                    }
                    else
                    {
                        Act(battle, unit, "attack", "", battle.Units.FirstOrDefault(u => u.Type == UNIT_TYPE_PLAYER && u.Alive), 1, pushes);
                    }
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
            var foeType = actor.Type == UNIT_TYPE_PLAYER ? UNIT_TYPE_ENEMY : UNIT_TYPE_PLAYER;
            if (target != null && !target.Alive) target = null;
            var targets = target != null ? new List<Unit> { target } : battle.Units.Where(u => u.Type == foeType && u.Alive).ToList();
            if (action == "attack" && target == null) targets = targets.Take(1).ToList();
            if (targets.Count == 0 || !PayMp(actor, abilityCode, battle.Player.PlayerBattleCh, pushes)) return;

            var targetJsons = new JsonArray();
            foreach (var t in targets)
            {
                var damage = Math.Max(1, actor.Offence * power - t.Defence / 2);
                damage = Math.Min(damage, t.Hp);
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
            if (battle.Units.Where(u => u.Type == foeType).All(u => !u.Alive)) End(battle, pushes);
        }

        /// <summary>A recovery by actor (an ability, for its MP, or an item) of one of the player's units (target_index 0: all of them).</summary>
        void Recover(Battle battle, Unit actor, int targetIndex, string action, string name, List<KeyValuePair<string, JsonObject>> pushes, int abilityCode)
        {
            if (battle.Over || !battle.Started || actor == null || !actor.Alive || !PayMp(actor, abilityCode, battle.Player.PlayerBattleCh, pushes)) return;
            var targets = battle.Units.Where(u => u.Type == UNIT_TYPE_PLAYER && u.Alive && (targetIndex == 0 || u.BattleIndex == targetIndex)).ToList();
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

        /// <summary>One side has fallen: the result goes out on the battle channel, then the finish on the player's.</summary>
        void End(Battle battle, List<KeyValuePair<string, JsonObject>> pushes)
        {
            battle.Over = true;
            battle.Won = battle.Units.Where(u => u.Type == UNIT_TYPE_ENEMY).All(u => !u.Alive);
            if (battle.Timer != null) battle.Timer.Change(Timeout.Infinite, Timeout.Infinite);
            pushes.Add(Info(BattleCh(battle), "battle_result", new JsonObject { ["won"] = battle.Won }));
            pushes.Add(Info(battle.Player.PlayerBattleCh, "battle_finished", null));
        }

        JsonArray SyncAll(Battle battle)
        {
            return new JsonArray(
                new JsonObject {
                    ["player_id"] = battle.Player.Id,
                    ["party_index"] = 1,
                    ["target_index"] = battle.TargetIndex,
                    ["party_type"] = "player",
                    ["name"] = battle.Player.Name,
                    ["waiting"] = false,
                    ["knockback"] = false,
                    ["in_out_status"] = 0,
                    ["units"] = new JsonArray(battle.Units.Where(u => u.Type == UNIT_TYPE_PLAYER).Select(u => (JsonNode)UnitJson(u)).ToArray()),
                },
                new JsonObject {
                    ["player_id"] = 0,
                    ["party_index"] = 0,
                    ["party_type"] = "enemy",
                    ["units"] = new JsonArray(battle.Units.Where(u => u.Type == UNIT_TYPE_ENEMY).Select(u => (JsonNode)UnitJson(u)).ToArray()),
                });
        }

        static string BattleCh(Battle battle)
        {
            return "/battle/" + battle.Id + "/info";
        }

        static Unit Own(Battle battle, int battleIndex)
        {
            return battle.Units.FirstOrDefault(u => u.Type == UNIT_TYPE_PLAYER && u.BattleIndex == battleIndex);
        }

        /// <summary>The enemy of that index if it stands, else the first enemy standing.</summary>
        static Unit Enemy(Battle battle, int battleIndex)
        {
            var enemies = battle.Units.Where(u => u.Type == UNIT_TYPE_ENEMY && u.Alive).ToList();
            return enemies.FirstOrDefault(u => u.BattleIndex == battleIndex) ?? enemies.FirstOrDefault();
        }
    }
}
