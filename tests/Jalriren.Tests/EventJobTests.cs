using System;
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
                var ap = server.State.Players[Device.KnownPlayerId].GetInt("ap");
                device.EnterGarden();
                device.Send("call GardenSceneController.OnClickBingoButton");

                var screen = device.ShowWhen("BingoScreen", "TitleText: 鎮守の森を踏破");
                Assert.Contains("CountText: 3/3", screen);
                // the completed line is stamped, then its reward is shown
                Assert.Contains("NumText: 10", device.ShowWhen("RewardTitleText: ビンゴ報酬確認"));
                Assert.Empty(device.Exceptions());
                var bingo = SocialJobTests.Api(server, Device.KnownPlayerUuid, "bingos")["bingos"][0];
                Assert.NotNull(bingo["top_row_reward_received_at"]);
                Assert.Null(bingo["center_row_reward_received_at"]);
                Assert.Equal(ap + 10, server.State.Players[Device.KnownPlayerId].GetInt("ap"));
            }
        }
    }
}
