// The start (not game code): plays the Unity player's part. It makes the first scene, runs the
// frame loop about 30 times a second, and reads typed lines as the touch screen:
//   show                 what the screen shows, what can be tapped or typed into, and the handlers
//   tap <name|path>      taps a button (or a pointer-click handler) by its object's name or path
//   press <name|path>    puts a finger down on a button and holds it; release <name|path> lifts it
//   drag <name|path> <dx> <dy>    moves a finger dx, dy pixels over it: begin-drag, drag, end-drag
//   call <Type>.<Method> [args]   calls a handler the scene wired to a button (OnClick…)
//   type <name|path> <text>       types into an input field
//   wait <seconds>       lets the game run
//   quit
// Options: --server host:port (the initial server, default 127.0.0.1:3000, also JALRIREN_SERVER),
//          --uuid <uuid> (the device has logged in before with this uuid), --quiet (no game log).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Jalriren.Core;
using UnityEngine.StandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) Environment.SetEnvironmentVariable("JALRIREN_SERVER", args[++i]);
                else if (args[i] == "--uuid" && i + 1 < args.Length) SetDeviceUuid(args[++i]);
                else if (args[i] == "--quiet") UnityEngine.Debug.quiet = true;
            }

            FirstScene.Create();

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true };
            reader.Start();

            const float frame = 1f / 30f;
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (true)
            {
                double started = clock.Elapsed.TotalSeconds;
                Player.Frame(frame);
                // What the game's code threw into the player goes to the console, as a player's log would show it.
                foreach (var e in Player.exceptions) Console.Error.WriteLine("exception: " + e);
                Player.exceptions.Clear();
                string line;
                if (started >= waitUntil && lines.TryTake(out line))
                {
                    var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    if (words[0] == "quit") break;
                    if (words[0] == "wait" && words.Length > 1) waitUntil = started + double.Parse(words[1]);
                    else Console.WriteLine(Run(words) ?? "ok");
                }
                var rest = frame - (clock.Elapsed.TotalSeconds - started);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            UnityEngine.Application.Quit();
            return 0;
        }

        static string Run(string[] words)
        {
            try
            {
                switch (words[0])
                {
                    case "show": return Touch.Show();
                    case "tap": return words.Length > 1 ? Touch.Tap(words[1]) : "tap <name|path>";
                    case "call": return words.Length > 1 ? Touch.Call(words[1], words[2..]) : "call <Type>.<Method> [args]";
                    case "press": return words.Length > 1 ? Touch.Press(words[1], true) : "press <name|path>";
                    case "release": return words.Length > 1 ? Touch.Press(words[1], false) : "release <name|path>";
                    case "type": return words.Length > 2 ? Touch.Type(words[1], string.Join(" ", words[2..])) : "type <name|path> <text>";
                    case "drag": return words.Length > 3 ? Touch.Drag(words[1], float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)) : "drag <name|path> <dx> <dy>";
                    default: return "commands: show, tap, press, release, drag, call, type, wait, quit";
                }
            }
            catch (Exception e)
            {
                return "error: " + (e.InnerException ?? e).Message;
            }
        }

        /// <summary>A device that logged in before keeps its uuid in its saved login data.</summary>
        static void SetDeviceUuid(string uuid)
        {
            SavableSingleton<LoginID>.Instance.uuid = uuid;
            SavableSingleton<LoginID>.Instance.Save();
        }
    }
}
