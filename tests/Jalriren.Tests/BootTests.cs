using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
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
        const string KnownPlayerUuid = "00000000-0000-4000-8000-000000000001";

        sealed class Device : IDisposable
        {
            readonly Process _process;

            public Device(StandInServer server, string uuid)
            {
                var host = Path.Combine(Path.GetDirectoryName(typeof(Host.FirstScene).Assembly.Location), "Host.dll");
                var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --quiet --server " + server.Host + (uuid == null ? "" : " --uuid " + uuid))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                };
                start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "jalriren-boot-" + Guid.NewGuid().ToString("N"));
                _process = Process.Start(start);
            }

            public string Send(string line)
            {
                _process.StandardInput.WriteLine(line);
                return _process.StandardOutput.ReadLine();
            }

            /// <summary>The screen once it shows what is expected, or the last one shown.</summary>
            public string ShowWhen(params string[] expected)
            {
                string screen = "";
                for (int i = 0; i < 60 && !expected.All(screen.Contains); i++)
                {
                    if (i > 0) _process.StandardInput.WriteLine("wait 0.5");
                    _process.StandardInput.WriteLine("show");
                    var sb = new StringBuilder();
                    string line;
                    while (!string.IsNullOrEmpty(line = _process.StandardOutput.ReadLine())) sb.AppendLine(line);
                    screen = sb.ToString();
                }
                return screen;
            }

            public void Dispose()
            {
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(10000)) _process.Kill();
                _process.Dispose();
            }
        }

        [Fact]
        public void ATapOnTheTitleLogsTheKnownPlayerIntoTheirGarden()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, KnownPlayerUuid))
            {
                var player = server.State.Players.Values.First(p => p.Id == 1).Profile;
                device.ShowWhen("scene: TapStart", "タップしてスタート");
                Assert.Equal("ok", device.Send("call TapStartSceneController.OnClickTapStart"));

                var garden = device.ShowWhen("scene: Garden", "PlayerNameText");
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
