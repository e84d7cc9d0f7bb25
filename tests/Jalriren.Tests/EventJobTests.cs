/*
 * Drives two seasonal events end to end. Each test starts StandInServer on port 0 with a Device
 * for the known player, opens the event from the garden by sending UI calls, and waits on screen
 * text with ShowWhen. It then checks the server's player state and API answers. The Tanabata test
 * also counts the server's logged requests to pace ten visits to other gardens, one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>The seasonal events that have an entry in the garden, driven through the start.</summary>
    public class EventJobTests
    {
        [Fact]
        public void TheBingoCardShowsItsCellsAndPaysTheCompletedLine()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Read before the flow, so the later equality shows the bingo reward did not raise
                // ap directly.
                var ap = server.State.Players[Device.KnownPlayerId].GetInt("ap");
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickBingoButton");

                var screen = device.ShowWhen("BingoScreen", "TitleText: 鎮守の森を踏破");
                Assert.Contains("CountText: 3/3", screen);
                // the completed line is stamped, then its reward is shown
                Assert.Contains("NumText: 10", device.ShowWhen("RewardTitleText: ビンゴ報酬確認"));
                Assert.Empty(device.Exceptions());
                // Only the top row's reward is marked received; the center row's stays null.
                var bingo = SocialJobTests.Api(server, Device.KnownPlayerUuid, "bingos")["bingos"][0];
                Assert.NotNull(bingo["top_row_reward_received_at"]);
                Assert.Null(bingo["center_row_reward_received_at"]);
                // the reward waits in the present box
                Assert.Equal(ap, server.State.Players[Device.KnownPlayerId].GetInt("ap"));
                Assert.Equal(3, (int)SocialJobTests.Api(server, Device.KnownPlayerUuid, "present_boxes").AsArray().Last()["attach_code"]);
            }
        }

        /// <summary>After ten visits to other gardens Tanabata's shadow stands in the player's own; it leads to its area.</summary>
        [Fact]
        public void TheTanabataShadowLeadsToItsGardenArea()
        {
            using (var server = StandInServer.Start(0))
            {
                var requests = new ConcurrentQueue<string>();
                // The server logs each request from its own threads, and the concurrent queue lets
                // this thread count them meanwhile.
                server.Log = requests.Enqueue;
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    for (int visit = 1; visit <= 10; visit++)
                    {
                        device.Send("call GardenSceneController.OnClickOtherGardenButton");
                        // Polls at most 50 times, every 200 ms, until this visit's
                        // other_garden_info request has been logged, then waits for the visited
                        // garden, so visits never overlap. A timeout falls through to ShowWhen
                        // rather than failing here.
                        for (int i = 0; i < 50 && requests.Count(r => r.Contains("other_garden_info")) < visit; i++) Thread.Sleep(200);
                        device.ShowWhen("scene: Garden", "DisplayIdText: ID：100000002");
                    }
                    device.Send("call GardenSceneController.OnClickReturnMyGardenButton");
                    // Waits for the second gardens.json GET, the first having come from entering
                    // the garden.
                    for (int i = 0; i < 50 && requests.Count(r => r.Contains("GET /api/gardens.json")) < 2; i++) Thread.Sleep(200);
                    device.ShowWhen("scene: Garden", "NextChallengeButtonImage");

                    device.Send("call TanabataEventManager.OnClickShadow");
                    Assert.Contains("RegionNameText: 七夕の庭", device.ShowWhen("RegionNameText: 七夕の庭", "AreaNameText"));
                    Assert.Empty(device.Exceptions());
                }
            }
        }
    }
}
