using System;
using System.Linq;
using GameServer;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// Boots the game as its start does: the host plays the Unity player against the stand-in
    /// server, and the title, the login chain (App and the real proxies) and the scenes run.
    /// </summary>
    public class BootTests
    {
        [Fact]
        public void ATapOnTheTitleLogsTheKnownPlayerIntoTheirGarden()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                var player = server.State.Players.Values.First(p => p.Id == 1).Profile;
                device.ShowWhen("scene: TapStart", "タップしてスタート");
                Assert.Equal("ok", device.Send("call TapStartSceneController.OnClickTapStart"));

                var garden = device.ShowWhen("scene: Garden", "NextChallengeButtonImage");
                Assert.Contains("PlayerNameText: " + (string)player["name"], garden);
                Assert.Contains("ApText: " + (int)player["ap"] + "／" + (int)player["max_ap"], garden);
                foreach (var placed in server.State.Players[1].Garden["garden_objects"].AsArray())
                {
                    Assert.Contains((string)server.State.MasterRow("item_masters", (int)placed["item_code"])["image_name"], garden);
                }
            }
        }

        [Fact]
        public void ADeviceTheServerDoesNotKnowGoesToPlayerCreation()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, null))
            {
                device.ShowWhen("scene: TapStart", "タップしてスタート");
                device.Send("call TapStartSceneController.OnClickTapStart");
                device.ShowWhen("LoginButton");
                Assert.Equal("ok", device.Send("tap LoginButton"));

                Assert.Contains("scene: PlayerCreate", device.ShowWhen("scene: PlayerCreate"));
            }
        }
    }
}
