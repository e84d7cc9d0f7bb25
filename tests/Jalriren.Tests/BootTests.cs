using System;
using System.Linq;
using System.Threading;
using GameServer;
using Jalriren.Core;
using Jalriren.LocalDebug;
using Player = UnityEngine.StandIn.Player;
using UnityEngine.UI;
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
                // The known player's profile, whose name and AP the garden screen is checked
                // against.
                var player = server.State.Players.Values.First(p => p.Id == Device.KnownPlayerId).Profile;
                device.ShowWhen("scene: TapStart", "タップしてスタート");
                Assert.Equal("ok", device.Send("call TapStartSceneController.OnClickTapStart"));

                // Waiting on the player's name as well as the scene means the overlay has its
                // data, not just the scene loaded.
                var garden = device.ShowWhen("scene: Garden", "NextChallengeButtonImage", "PlayerNameText: " + (string)player["name"]);
                Assert.Contains("PlayerNameText: " + (string)player["name"], garden);
                // AP is drawn as current／max, joined by a full-width slash.
                Assert.Contains("ApText: " + (int)player["ap"] + "／" + (int)player["max_ap"], garden);
                // Each object placed in the player's garden must be drawn under its item master's
                // image name.
                foreach (var placed in server.State.Players[Device.KnownPlayerId].Garden["garden_objects"].AsArray())
                {
                    Assert.Contains((string)server.State.MasterRow("item_masters", (int)placed["item_code"])["image_name"], garden);
                }
            }
        }

        [Fact]
        public void ADeviceTheServerDoesNotKnowGoesToPlayerCreation()
        {
            // A null uuid gives a device the server has no player for.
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

        /// <summary>Back at the title after a forced return: no menu bar and nothing to go back to;
        /// a tap logs in again (the masters are read again) into the garden.</summary>
        static void LogsInAgainFromTheTitle(Device device)
        {
            var title = device.ShowWhen("scene: TapStart", "タップしてスタート");
            Assert.Contains("TapStartText: タップしてスタート", title);
            // Neither the overlay nor the player's name may be left over from the garden.
            Assert.DoesNotContain("MainOverlay", title);
            Assert.DoesNotContain("PlayerNameText", title);
            // EnterGarden returns the garden screen; the challenge button there shows that the
            // second login completed.
            Assert.Contains("NextChallengeButtonImage", device.EnterGarden());
        }

        /// <summary>Closes the confirm window that shows text once it has opened: its close button
        /// takes no tap while the window opens.</summary>
        static void Confirm(Device device, string text)
        {
            device.ShowWhen(text);
            // A fixed wait, because the text is drawn before the window has finished opening.
            Thread.Sleep(500);
            Assert.Equal("ok", device.Send("tap ConfirmWindowPrefab(Clone)/CloseButton"));
        }

        [Fact]
        public void AKnownPlayerSentBackByA401AfterTheServerRestartsLogsInAgain()
        {
            // Not in a using: the variable is reassigned to a restarted server, and finally
            // disposes whichever instance it holds last.
            var server = StandInServer.Start(0);
            try
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.EnterGarden();
                    // The port is kept so the restarted server listens where the device already
                    // points.
                    var port = server.Port;
                    server.Dispose();
                    server = StandInServer.Start(port);
                    // The device's next API call reaches the restarted server and ends in the
                    // confirm window that asks for a login.
                    Assert.Equal("ok", device.Send("call GardenSceneController.OnClickPresentBoxButton"));
                    Confirm(device, "MainText: ログインが必要です。");
                    LogsInAgainFromTheTitle(device);
                }
            }
            finally
            {
                server.Dispose();
            }
        }

        /// <summary>A login lost to a transport error (the server gone after the title opened) shows
        /// the login-failed dialog, whose close goes back to the title.</summary>
        [Fact]
        public void ALoginThatFindsTheServerGoneShowsTheLoginFailedDialogAndGoesBackToTheTitle()
        {
            var server = StandInServer.Start(0);
            try
            {
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    device.ShowWhen("scene: TapStart", "タップしてスタート");
                    var port = server.Port;
                    // The server goes away after the title has opened but before the tap, so the
                    // login request itself fails in transport.
                    server.Dispose();
                    Assert.Equal("ok", device.Send("call TapStartSceneController.OnClickTapStart"));
                    Assert.Contains("MainText: ログインできませんでした。", device.ShowWhen("ログイン失敗", "MainText: ログインできませんでした。"));
                    // The failure must come out only as the dialog, with no exception caught by
                    // the player.
                    Assert.Empty(device.Exceptions());
                    // The server is back before the dialog closes, so the login from the title can
                    // reach it.
                    server = StandInServer.Start(port);
                    Confirm(device, "MainText: ログインできませんでした。");
                    LogsInAgainFromTheTitle(device);
                }
            }
            finally
            {
                server.Dispose();
            }
        }

        [Fact]
        public void AKnownPlayerSentBackWhenTheRealtimeConnectionDropsLogsInAgain()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                // Into a battle, whose commands go over the realtime connection.
                MapJobTests.OpenPartySelect(device, 1);
                Assert.Equal("ok", device.Send("call PartyListItem[0].OnClickThis"));
                Assert.Equal("ok", device.Send("call PartySelectScreen.OnClickGoExpeditionButton"));
                device.ShowWhen("scene: SoloBattle", "CharaName: 桜");
                // Only the realtime connection is cut, and the battle that uses it shows the
                // disconnect message.
                server.RealtimeDown = true;
                Confirm(device, "MainText: サーバとの接続が切れました。");
                // Restored before the title, so the new login's realtime connection can come up.
                server.RealtimeDown = false;
                LogsInAgainFromTheTitle(device);
            }
        }

        [Fact]
        public void AKnownPlayerSentBackAtTheLoginBonusResetLogsInAgainAndItsStoryPlayersSleep()
        {
            using (var server = StandInServer.Start(0))
            {
                // The server's clock stands half a minute before the next reset hour (masters:
                // offset_hours_to_reset_login_bonus) when the device logs in.
                var reset = DateTime.Today.AddHours(4);
                // If 4 o'clock today has already passed, the next reset is 4 o'clock tomorrow.
                if (reset <= DateTime.Now) reset = reset.AddDays(1);
                // ClockShift offsets the server's clock so that Now is 30 s before the reset; at
                // 10:00 with a reset at 04:00 tomorrow, the shift is 17 h 59 m 30 s.
                server.State.ClockShift = reset.AddSeconds(-30) - DateTime.Now;
                using (var device = new Device(server, Device.KnownPlayerUuid))
                {
                    // No story plays in the garden (a playing one would hold the reset back).
                    Assert.DoesNotContain("StoryPlayer", device.EnterGarden());
                    while (server.State.Now < reset.AddSeconds(3)) Thread.Sleep(200);
                    // The next call after the reset hour sends the player back.
                    device.Send("call GardenSceneController.OnClickPresentBoxButton");
                    // The call made after the reset brings up the reset message, which Confirm
                    // waits for and closes.
                    Confirm(device, "MainText: ログインボーナスが更新されました。");
                    LogsInAgainFromTheTitle(device);
                }
            }
        }

        [Fact]
        public void ATitleOpenedWithTheServerDownAsksAgainWhenTappedOnceTheServerIsBack()
        {
            // A server is started only to get a free port and is disposed at once, so the title
            // opens with nothing listening; the disposed instance is still handed to the Device.
            var down = StandInServer.Start(0);
            var port = down.Port;
            down.Dispose();
            using (var device = new Device(down, Device.KnownPlayerUuid))
            {
                // The title's own request fails and is shown as a communication error.
                Confirm(device, "MainText: 通信エラーが発生しました。");
                // A new server on the saved port brings the service back before the tap.
                using (var server = StandInServer.Start(port))
                {
                    Assert.Equal("ok", device.Send("call TapStartSceneController.OnClickTapStart"));
                    Assert.Contains("NextChallengeButtonImage", device.EnterGarden());
                }
            }
        }

        [Fact]
        public void ANewPlayerWhoSkipsThePrologueStillNamesThePlayerAndFightsTheFirstBattle()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, null))
            {
                device.ShowWhen("scene: TapStart", "タップしてスタート");
                device.Send("call TapStartSceneController.OnClickTapStart");
                device.ShowWhen("LoginButton");
                device.Send("tap LoginButton");
                // The prologue story opens on its first line of dialogue.
                device.ShowWhen("scene: PlayerCreate", "SerifText: ……気がつくと");

                // The game-start story skips without asking, up to the step that asks the name.
                Assert.Equal("ok", device.Send("tap SkipButtonGO"));
                var screen = device.ShowWhen("scene: PlayerCreate", "SerifText: よろしければ、あなたのお名前を教えてください。");
                Assert.Contains("SerifText: よろしければ、あなたのお名前を教えてください。", screen);
                Assert.DoesNotContain("YesNoWindow", screen);
                // type fills the InputField with the name, and the decide button then sends it.
                Assert.Equal("ok", device.Send("type InputField はるか"));
                Assert.Equal("ok", device.Send("call StoryPlayer.OnClickInputDecideButton"));
                device.ShowWhen("SerifText: はるかさま、ですね。");
                // Under the Sync lock, some player on the server must now have the typed name, so
                // the name was stored and not only shown.
                lock (server.State.Sync) Assert.Contains(server.State.Players.Values, p => (string)p.Profile["name"] == "はるか");

                // Past the name the story plays on to its end (the skip is spent), and the first
                // battle begins.
                for (int i = 0; i < 30 && !device.ShowWhen("scene:").Contains("scene: SoloBattle"); i++)
                {
                    // Each click advances the story one step; the loop allows up to 30 clicks, 300
                    // ms apart, to reach the battle.
                    device.Send("call StoryPlayer.OnPointerClick");
                    Thread.Sleep(300);
                }
                Assert.Contains("CharaName: 桜", device.ShowWhen("scene: SoloBattle", "CharaName: 桜"));
            }
        }

        [Fact]
        public void TheSoundTestPlaysABgmAndAnSeAndGoesBack()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                Assert.Equal("ok", device.Send("call GardenSceneController.OnClickOtherButton"));
                // Each step waits until the next window's method is listed before calling it.
                device.ShowWhen("OtherWindow.OnClickSoundButton");
                Assert.Equal("ok", device.Send("call OtherWindow.OnClickSoundButton"));
                device.ShowWhen("SettingWindow.OnClickSoundTestButton");
                Assert.Equal("ok", device.Send("call SettingWindow.OnClickSoundTestButton"));
                // The sound test opens as a scene of its own: the settings window is gone, and BGM
                // index 1 is listed as shop01.
                Assert.DoesNotContain("SettingWindow", device.ShowWhen("scene: SoundTest", "SoundTestSceneController.OnClickBGMButton <index>", "1: shop01"));

                Assert.Equal("ok", device.Send("call SoundTestSceneController.OnClickBGMButton 1"));
                device.ShowWhen("PlayingText: 再生中: shop01");
                Assert.Equal("ok", device.Send("call SoundTestSceneController.OnClickSEButton 0"));
                // Both names are listed, so starting the SE did not stop the BGM.
                device.ShowWhen("PlayingText: 再生中: shop01, se_00_enemystance");

                Assert.Equal("ok", device.Send("tap ReturnButton"));
                Assert.Contains("NextChallengeButtonImage", device.ShowWhen("scene: Garden", "NextChallengeButtonImage"));
            }
        }

        [Fact]
        public void TheReturnButtonGoesBackToTheSceneLeftLast()
        {
            using (var server = StandInServer.Start(0))
            using (var device = new Device(server, Device.KnownPlayerUuid))
            {
                device.EnterGarden();
                // The shop and the unit menu are entered again while they are still on the back stack.
                foreach (var scene in new[] { "Shop", "UnitMenu", "Gacha", "Shop", "UnitMenu" })
                {
                    Assert.Equal("ok", device.Send("call MainOverlayController.OnClick" + scene + "Button"));
                    // The Gacha button's scene is named GachaMenu, hence the name switch.
                    device.ShowWhen("scene: " + (scene == "Gacha" ? "GachaMenu" : scene), "ReturnButton");
                }

                // After Shop, UnitMenu, Gacha, Shop and UnitMenu, the return goes to Shop, the
                // scene left last, and not to an older entry.
                Assert.Equal("ok", device.Send("tap ReturnButton"));
                Assert.Contains("scene: Shop", device.ShowWhen("scene: Shop"));
            }
        }

        [Fact]
        public void TheDebugLocalLoginCallsThisMachinesServer()
        {
            // ApiServer is a local server on this machine whose received requests the test reads.
            using (var api = new ApiServer())
            {
                // The variable's value is saved and put back in finally, so later tests do not see
                // this address.
                var saved = Environment.GetEnvironmentVariable(ServerConfig.SERVER_ENV);
                Environment.SetEnvironmentVariable(ServerConfig.SERVER_ENV, "127.0.0.1:" + api.port);
                try
                {
                    Player.Reset();
                    Player.CreatePlaceholder("App", null);
                    Player.CreatePlaceholder("ButtonGroup", null);
                    Player.CreatePlaceholder("InputField", null).AddComponent<InputField>().text = "1";
                    Player.CreatePlaceholder("IpAddrInputField", null).AddComponent<InputField>();
                    // The login button's handler is called directly on the AutoLogin component.
                    Player.CreatePlaceholder("AutoLogin", null).AddComponent<AutoLogin>().OnClickSutoLocalLogin();
                    // Runs the player until the API server has received a request, with 3 as the
                    // limit.
                    Player.RunUntil(() => api.requests.Count > 0, 3);

                    // The request path and apiHost together show the login went to this machine's
                    // address, taken from the environment variable.
                    Assert.Equal("/api/users/debug_login", api.requests[0].Url.AbsolutePath);
                    Assert.Equal("http://127.0.0.1:" + api.port, ServerConfig.Instance.apiHost);
                }
                finally
                {
                    Environment.SetEnvironmentVariable(ServerConfig.SERVER_ENV, saved);
                }
            }
        }
    }
}
