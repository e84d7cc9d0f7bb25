using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServer;

namespace Jalriren.Tests
{
    /// <summary>
    /// A device running the game through its start (host/): typed lines in, the screen read back.
    /// </summary>
    public sealed class Device : IDisposable
    {
        /// <summary>The stand-in server's known player (stubs/GameServer/data/players.json).</summary>
        public const string KnownPlayerUuid = "00000000-0000-4000-8000-000000000001";

        /// <summary>The known player's id, and that of the second known player (uuid …0002), who leads guild 1.</summary>
        public const int KnownPlayerId = 101, OwnerPlayerId = 102;

        readonly Process _process;
        readonly List<string> _exceptions = new List<string>();

        public Device(StandInServer server, string uuid)
        {
            var host = Path.Combine(Path.GetDirectoryName(typeof(Host.FirstScene).Assembly.Location), "Host.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\" --quiet --server " + server.Host + (uuid == null ? "" : " --uuid " + uuid))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "jalriren-boot-" + Guid.NewGuid().ToString("N"));
            _process = Process.Start(start);
            // The game's log: what its code threw comes as "exception: …" and the stack below it.
            _process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                lock (_exceptions)
                {
                    if (e.Data.StartsWith("exception: ")) _exceptions.Add(e.Data);
                    else if (e.Data.StartsWith("   at ") && _exceptions.Count > 0 && !_exceptions[_exceptions.Count - 1].Contains("\n")) _exceptions[_exceptions.Count - 1] += "\n" + e.Data;
                }
            };
            _process.BeginErrorReadLine();
        }

        /// <summary>What the game's code has thrown so far, as the log shows it (the exception and where).</summary>
        public string[] Exceptions()
        {
            // The log is read beside the screen: what the last frames threw comes in a moment later.
            Thread.Sleep(300);
            lock (_exceptions) return _exceptions.ToArray();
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
            for (int i = 0; i < 120 && !expected.All(screen.Contains); i++)
            {
                if (i > 0) _process.StandardInput.WriteLine("wait 0.5");
                screen = Show();
            }
            return screen;
        }

        /// <summary>Lets the game run for seconds; the screen after them.</summary>
        public string Wait(int seconds)
        {
            _process.StandardInput.WriteLine("wait " + seconds);
            return Show();
        }

        string Show()
        {
            _process.StandardInput.WriteLine("show");
            var sb = new StringBuilder();
            string line;
            while (!string.IsNullOrEmpty(line = _process.StandardOutput.ReadLine())) sb.AppendLine(line);
            return sb.ToString();
        }

        /// <summary>From the title into the garden, as a tap on the title does for a known device;
        /// the garden has entered once its next-challenge button shows.</summary>
        public string EnterGarden()
        {
            ShowWhen("scene: TapStart", "タップしてスタート");
            Send("call TapStartSceneController.OnClickTapStart");
            return ShowWhen("scene: Garden", "NextChallengeButtonImage");
        }

        public void Dispose()
        {
            _process.StandardInput.WriteLine("quit");
            if (!_process.WaitForExit(10000)) _process.Kill();
            _process.Dispose();
        }
    }
}
