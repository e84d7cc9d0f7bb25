/*
 * Drives SoloBattle with no server behind its pushes. The constructor resets Player, puts a battle
 * of one party unit against one enemy into App.core, gives each chip path a MovieClipAsset and
 * wires BattleUnitManager and BattleUIManager to each other. It also sets both managers into
 * BaseBattle's private fields by reflection, before CreateUnit builds the units. Push wraps an
 * info in the JSON of the battle channel and hands it to a new BattleEventHandler, so each
 * assertion after it sees the event applied. Only the skill test starts a StandInServer, to watch
 * over Faye the command its button publishes.
 */
using System.Collections.Generic;
using System.Reflection;
using Jalriren.Battle;
using Jalriren.Battle.UI;
using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.Proxy.Faye;
using Jalriren.SwfMovieClip;
using Jalriren.VO;
using LitJson;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>A solo battle on the stand-in's blank field: the player's unit 1 against enemy 1.</summary>
    [Collection("Player")]
    public class BattleTests
    {
        readonly SoloBattle _battle = new SoloBattle();
        readonly BattleUnitManager _units;
        readonly BattleUIManager _ui;
        readonly UnitVO _unitVO = new UnitVO { id = 11, battle_index = 1, name = "式姫", real_hp = 500, max_hp = 500, appearance_code = 1 };
        readonly EnemyUnitVO _enemyVO = new EnemyUnitVO { id = 21, battle_index = 1, name = "鬼", code = 900, chip_path = "enemy/oni", real_hp = 1000, max_hp = 1000 };

        public BattleTests()
        {
            Player.Reset();
            App.core.playerVO.id = 7;
            // _enemyVO's code 900 needs a master row under that code.
            MasterVO.Instance.EnemyUnitMasterDic = new Dictionary<int, EnemyUnitMasterVO> { { 900, new EnemyUnitMasterVO { code = 900 } } };
            foreach (var chip in new[] { _unitVO.chip_path, _enemyVO.chip_path })
            {
                BattleAssets.Instance.SetAsset(chip, new GameObject(chip).AddComponent<MovieClipAsset>().gameObject);
            }
            var party = new BattlePartyVO { player_id = 7, party_index = 1 };
            party.unitVOs.Add(_unitVO);
            App.core.currentBattleVO = new BattleVO { id = 1, battleType = BattleVO.BattleType.SOLO, enemy_unitVOs = new List<EnemyUnitVO> { _enemyVO } };
            App.core.currentBattleVO.battle_partyVOs.Add(party);
            App.core.currentSoloBattle = _battle;

            var field = new GameObject("SoloBattle");
            _units = field.AddComponent<BattleUnitManager>();
            field.AddComponent<TargetManager>();
            _ui = new GameObject("BattleUIManager").AddComponent<BattleUIManager>();
            _units.uiManager = _ui;
            _ui.unitManager = _units;
            // BaseBattle's managers are private fields, so they are set by reflection; if a field
            // were renamed, GetField would return null and SetValue would throw.
            typeof(BaseBattle).GetField("_battleUnitManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_battle, _units);
            typeof(BaseBattle).GetField("_battleUIManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_battle, _ui);
            // CreateUnit comes last, once the managers know each other and the battle is in
            // App.core.
            _units.CreateUnit();
        }

        static void Push(string infoType, string info)
        {
            // Nothing keeps the handler: the tests read the event's effect right after
            // construction.
            new BattleEventHandler(BattleEventHandler.BATTLE_CHANNEL_EVENT,
                JsonMapper.ToObject("{\"time\":1.5,\"data\":{\"info_type\":\"" + infoType + "\",\"info\":" + info + "}}"));
        }

        /// <summary>Enemy 1 as the server sends it, without the closing brace.</summary>
        static string Enemy(int hp)
        {
            // Left open so a caller can add fields such as effect_info before closing it;
            // Enemy(700) + "}" is a whole enemy.
            return "{\"unit_type\":2,\"battle_index\":1,\"real_hp\":" + hp + ",\"max_hp\":1000,\"pos\":1";
        }

        [Fact]
        public void PushedActionsBuffsAndResultsChangeTheBattle()
        {
            Assert.True(_units.IsCreatedUnit());
            Push("action", "{\"action\":{\"action\":\"attack\",\"name\":\"\"},\"actor\":{\"unit_type\":1,\"battle_index\":1,\"real_hp\":500,\"max_hp\":500},"
                + "\"targets\":[" + Enemy(700) + ",\"effect_info\":{\"hp_value\":[300],\"hp_type\":2}}]}");
            // The pushed target carries real_hp 700, matching the 300 hp_value taken from 1000.
            Assert.Equal(700, _enemyVO.battle_real_hp);
            Assert.True(_enemyVO.alive);

            // ability_kind 12 starting sets poison; the "}}" closes both the actor and the info.
            Push("buff_notify", "{\"ability_kind\":12,\"start\":true,\"actor\":" + Enemy(700) + "}}");
            Assert.True(_enemyVO.hasPoison);
            // The ending notify carries real_hp 0, which the enemy takes, so it is no longer
            // alive.
            Push("buff_notify", "{\"ability_kind\":12,\"start\":false,\"actor\":" + Enemy(0) + "}}");
            Assert.False(_enemyVO.hasPoison);
            Assert.False(_enemyVO.alive);

            Push("battle_result", "{\"won\":true}");
            Assert.True(_battle.won);
            Assert.Equal(BaseBattle.ReturnStatus.CANNOT_PAUSE, _battle.OnEnterFrame());
            // A later result replaces the earlier one, so won goes back to false.
            Push("battle_result", "{\"won\":false}");
            Assert.False(_battle.won);
        }

        [Fact]
        public void TappingAnEnemySkillPublishesItForTheFirstEnemyThatCanBeHit()
        {
            MasterVO.Instance.ActiveAbilityMasterDic = new Dictionary<int, ActiveAbilityMasterVO> { { 5, new ActiveAbilityMasterVO { code = 5, name = "斬撃", target_kind = 10, recast_sec = 10 } } };
            var ability = new ActiveAbilityVO { code = 5 };
            var button = new GameObject("ActionButton").AddComponent<ActionButton>();
            // The panel manager gets the own units before the button is set up for unit 11's
            // ability 5.
            _ui.panelManager.Init(_units.ownBattleUnitList, _ui);
            button.Init(_ui, _unitVO, ability);
            button.SetSilenceActive(false);
            Player.Frame();

            var commands = new List<JsonData>();
            using (var server = GameServer.StandInServer.Start(0))
            {
                App.serverConfig.SetConfigFromDebugInput(server.Host);
                App.loader.client_id = "client";
                var faye = App.proxy.fayeProxy;
                faye.CreateClient();
                faye.OpenBattleCh(1);
                var observer = new global::Faye.Client(App.serverConfig.fayeUrl);
                bool subscribed = false;
                // A second Faye client listens on battle 1's command channel and keeps each
                // message's data.
                observer.Subscribe("/battle/1/command", json => commands.Add(json["data"]), () => subscribed = true);
                // pump calls HandleMessage on both clients each pass of Player.RunUntil until done
                // holds or the 10f limit runs out, and returns whether done was reached.
                System.Func<System.Func<bool>, bool> pump = done => Player.RunUntil(() => { faye.HandleMessage(); observer.HandleMessage(); return done(); }, 10f);
                // The tap waits for the subscription so the command can't go out before anyone
                // listens.
                Assert.True(pump(() => subscribed));

                button.OnPointerUp(null);
                Assert.True(pump(() => commands.Count > 0));
                observer.Disconnect();
                faye.Disconnect();
            }
            // The skill goes to enemy_index 1, the only enemy, as ability_enemy with code 5.
            Assert.Equal("ability_enemy", (string)commands[0]["command_type"]);
            Assert.Equal(5, (int)commands[0]["ability_code"]);
            Assert.Equal(1, (int)commands[0]["enemy_index"]);
            Assert.True(_unitVO.action_inquiry);
        }
    }
}
