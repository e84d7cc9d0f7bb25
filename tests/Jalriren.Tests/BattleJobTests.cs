/*
 * Drives solo battles end to end through a Device against a StandInServer started on port 0. Each
 * test sets out with party 壱 through SetOut, then waits on the drawn screen through ShowWhen or
 * Do. It checks both what the screen shows and the player's data held in the server's state.
 * OpenPartySelect, Do, Row and Garden come in through the static using of MapJobTests. Reads of
 * the battle id go through BattleId, which takes the state's Sync lock because the server may be
 * writing that data while a test polls it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using GameServer;
using Xunit;
using static Jalriren.Tests.MapJobTests;

namespace Jalriren.Tests
{
    /// <summary>
    /// Solo battles driven through the start: the client sends its commands over Faye and draws
    /// what the stand-in's battle server (BattleSim) pushes, until battles/finish and the result.
    /// </summary>
    public class BattleJobTests
    {
        /// <summary>Party 壱 sets out to area 2 (鎮守の森) and the battle is drawn.</summary>
        static void SetOut(Device device)
        {
            OpenPartySelect(device, 1);
            Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));
            // The texts after the call are what Do waits for, so SetOut returns only once the
            // battle scene is up with 桜 drawn.
            Do(device, "call PartySelectScreen.OnClickGoExpeditionButton", "scene: SoloBattle", "CharaName: 桜");
        }

        /// <summary>
        /// 鎮守の森's first enemy group may drop a bonus item (at ratio 0: it never does), and 桜
        /// has avatar bonus level 3: her row in the result's unit list shows it.
        /// </summary>
        [Fact]
        public void AWonBattleShowsItsRewardAndMissionsAndOpensTheNextArea()
        {
            using (var server = StandInServer.Start(0))
            {
                // The masters are changed before the Device is made, so the battle the device
                // starts reads the added drop row.
                server.State.MasterRow("enemy_group_masters", 2)["drop_item_masters"].AsArray()
                    .Add(JsonNode.Parse("{\"item_code\":101,\"drop_type\":2,\"drop_num\":1,\"drop_ratio\":0}"));
                Row(server.State.Players[Device.KnownPlayerId], "units", "id", 1)["drop_bonus_level"] = 3;
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    SetOut(device);
                    // The retry button's text is drawn only on the result window, so waiting for
                    // it marks the battle's end.
                    var result = device.ShowWhen("AgainText: もう一度");
                    Assert.Contains("AreaText: はじまりの里 鎮守の森", result);
                    Assert.Contains("MissionText: 式姫が一体も倒れずに勝利する", result);
                    // The Environment.NewLine joins make the match hold only where LevelText sits
                    // on the row right under StatusText, indented two spaces in the dumped tree.
                    Assert.Contains("StatusText: Lv5" + Environment.NewLine + "  LevelText: 3" + Environment.NewLine, result);

                    var player = server.State.Players[Device.KnownPlayerId];
                    // These values come from the server's state, not the screen: after the win the
                    // current area has moved from 2 to 3 and AP stands at 37.
                    Assert.Equal(3, player.GetInt("current_area_code"));
                    Assert.Equal(37, player.GetInt("ap"));
                    // A set first_mission_finished_at on area 2's row shows the mission was
                    // recorded against that area.
                    Assert.NotNull(Row(player, "areas", "area_code", 2)["first_mission_finished_at"]);
                    Do(device, "call BattleResultWindow.OnClickNextButton", "scene: WorldMap");
                }
            }
        }

        [Fact]
        public void AWithdrawalFromTheSuspendMenuSurrendersTheBattle()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                SetOut(device);
                // The battle is paused into its menu first, because the withdraw button belongs to
                // that menu.
                Assert.Equal("ok", device.Send("call SoloBattleScene.SuspendAndOpenMenu"));
                Assert.Equal("ok", device.Send("call SoloSuspendMenu.OnClickWithdrawButton"));
                device.ShowWhen("scene: WorldMap");

                var player = server.State.Players[Device.KnownPlayerId];
                // After the withdrawal the player stays in area 2, and the battle's mode is stored
                // as 10.
                Assert.Equal(2, player.GetInt("current_area_code"));
                Assert.Equal(10, (int)player.Data["battle"]["mode"]);
            }
        }

        [Fact]
        public void TheResultReportsEachUnitsDamageAndARetryFightsAgain()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                SetOut(device);
                device.ShowWhen("AgainText: もう一度");
                // The result's win animation has begun before the player taps.
                Thread.Sleep(1000);
                // Do waits for AverageGiveDamageText, and the returned report must also hold the
                // per-unit GiveDamageText rows.
                Assert.Contains("GiveDamageText", Do(device, "call BattleResultWindow.OnClickReportButton", "AverageGiveDamageText"));

                Assert.Equal("ok", device.Send("call BattleReportWindow.OnClickClose"));
                var player = server.State.Players[Device.KnownPlayerId];
                // The id is read before the retry, so the new battle can be told apart by its id
                // rising by exactly one.
                var firstBattle = BattleId(server, player);
                Assert.Equal("ok", device.Send("call BattleResultWindow.OnClickRetryButton"));
                // Polls up to 100 times at 200 ms, about 20 s, for the server to start the next
                // battle; the assert after it fails if none starts.
                for (int i = 0; i < 100 && BattleId(server, player) == firstBattle; i++) Thread.Sleep(200);
                Assert.Equal(firstBattle + 1, BattleId(server, player));
                device.ShowWhen("scene: SoloBattle", "CharaName: 桜");
            }
        }

        /// <summary>桜's first skill (一閃, 10 MP in the masters) is paid from her 65 MP.</summary>
        [Fact]
        public void ASkillCostsItsMp()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                SetOut(device);
                // Waiting on the skill's cost text means the action buttons are drawn, and at that
                // point MpText still shows the full 65.
                Assert.Contains("MpText: 65", device.ShowWhen("Mp: 10"));
                // A press and then a release make one tap on the first action button.
                Assert.Equal("ok", device.Send("press PrefabActionButton(Clone)[0]"));
                Assert.Equal("ok", device.Send("release PrefabActionButton(Clone)[0]"));
                // The wait ends once the MP shows 55, which is 65 less the skill's 10.
                Assert.Contains("MpText: 55", device.ShowWhen("MpText: 55"));
            }
        }

        /// <summary>
        /// Reads the player's current battle id under the state's Sync lock.
        /// </summary>
        static int BattleId(StandInServer server, Player player)
        {
            lock (server.State.Sync) return (int)player.Data["battle"]["id"];
        }

        [Fact]
        public void DoubleSpeedAndAutoAreSentAndKeptForTheNextBattle()
        {
            using (var server = StandInServer.Start(0))
            {
                // The queue collects each logged request; being concurrent, it can be enumerated
                // while the server keeps adding to it.
                var requests = new ConcurrentQueue<string>();
                server.Log = requests.Enqueue;
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    SetOut(device);
                    Assert.Equal("ok", device.Send("call BattleUIManager.OnClickSpeedButton"));
                    Assert.Equal("ok", device.Send("call BattleUIManager.OnClickAutoButton"));
                    device.ShowWhen("AgainText: もう一度");
                    // Double speed must appear as a battle_speed command with speed2x true, and
                    // auto as any set_ai command.
                    Assert.Contains(requests, r => r.Contains("\"command_type\":\"battle_speed\"") && r.Contains("\"speed2x\":true"));
                    Assert.Contains(requests, r => r.Contains("\"command_type\":\"set_ai\""));

                    Thread.Sleep(1000);
                    Assert.Equal("ok", device.Send("call BattleResultWindow.OnClickRetryButton"));
                    device.ShowWhen("scene: SoloBattle", "CharaName: 桜");
                    Func<string, bool> spedStart = r => r.Contains("\"command_type\":\"start\"") && r.Contains("\"speed2x\":true");
                    // The second battle's start may be logged after its scene draws, so this polls
                    // up to 50 times at 200 ms for a start carrying speed2x true.
                    for (int i = 0; i < 50 && !requests.Any(spedStart); i++) Thread.Sleep(200);
                    // Exactly two set_ai commands: the tap sent one, and the second battle sent
                    // another without a tap, so auto was kept.
                    Assert.Equal(2, requests.Count(r => r.Contains("\"command_type\":\"set_ai\"")));
                    Assert.Contains(requests, r => spedStart(r));
                }
            }
        }

        [Fact]
        public void ASpeedRunIsFoughtAndItsBestTimeKept()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                Garden(device);
                // The speed-run button leads straight to party select; the wait is for the
                // expedition call to be listed there.
                Do(device, "call MainOverlayController.OnClickSpeedRunButton", "[call] PartySelectScreen.OnClickGoExpeditionButton");
                Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));
                Assert.Contains("FieldImage: [field_002]", Do(device, "call PartySelectScreen.OnClickGoExpeditionButton", "scene: SoloBattle", "FieldImage: [field_002]"));
                device.ShowWhen("AreaText: 百鬼夜行 壱", "AgainText: もう一度");

                // A best time above zero on speed run code 1 shows the finished run was stored.
                Assert.True((int)Row(server.State.Players[Device.KnownPlayerId], "speed_runs", "code", 1)["best_time"] > 0);
            }
        }
    }
}
