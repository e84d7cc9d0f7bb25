// Stand-in of Unity's player services: Time, Application, Screen, SystemInfo, Input, PlayerPrefs
// (kept in a file under Application.persistentDataPath), Debug and its ILogger (to the console),
// and the attributes the game's fields carry.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Player services keep their state in static members: Time moves only through Advance,
    /// PlayerPrefs stays in memory until Save writes the JSON file, and each Debug message reaches
    /// logMessageReceivedThreaded before the console filter is applied.
    /// </summary>
    public static class Time
    {
        static float _time, _deltaTime;
        static int _frameCount;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return _deltaTime; } }
        public static float time { get { return _time; } }
        public static int frameCount { get { return _frameCount; } }
        public static float realtimeSinceStartup { get { return (float)Player.clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float unscaledDelta)
        {
            _deltaTime = unscaledDelta * timeScale;
            _time += _deltaTime;
            _frameCount++;
        }

        internal static void Reset()
        {
            _time = 0f;
            _deltaTime = 0f;
            timeScale = 1f;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>The game is a mobile client that bills through Google Play, so the stand-in plays an Android device.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = 30;

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "jalriren-player");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        /// <summary>URLs the game opens in the device's browser; the stand-in keeps them to be read back.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>A device with no advertising identifier: tracking is off.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            callback("", false, null);
            return true;
        }

        public static bool isQuitting { get; private set; }

        /// <summary>
        /// PlayerPrefs are not written here, unlike Unity, which saves them to disk when the
        /// application quits, so a caller must call Save first.
        /// </summary>
        public static void Quit()
        {
            isQuitting = true;
            Player.Broadcast("OnApplicationQuit");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceivedThreaded;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size here, unlike Unity, which reports the device's screen.
        /// </summary>
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "StandIn"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// A fixed value here, unlike Unity, which reports the device's memory in megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 2048; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>No touch screen: the start taps buttons through their onClick instead.</summary>
    public static class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        var loaded = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
                        if (loaded != null) _values = loaded;
                    }
                }
                return _values;
            }
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values)); }

        /// <summary>Forgets what is held in memory, so the next read comes from the file (a restart of the player).</summary>
        internal static void Reload() { _values = null; }
    }

    public interface ILogHandler { }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(object message);
        void Log(string tag, object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
    }

    class ConsoleLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        bool Allowed(LogType type)
        {
            // Unity lets a message through when its type is at or above the filter (Error is the most severe).
            return logEnabled && (type == LogType.Exception || (int)type <= (int)filterLogType);
        }

        internal void Write(LogType type, string text)
        {
            // The stack trace passed on is always empty here, where Unity supplies one.
            Application.RaiseLog(text, "", type);
            if (!Allowed(type) || Debug.quiet) return;
            var line = "[" + type + "] " + text;
            if (type == LogType.Error || type == LogType.Exception) Console.Error.WriteLine(line);
            else Console.WriteLine(line);
        }

        public void Log(object message) { Write(LogType.Log, Convert.ToString(message)); }
        public void Log(string tag, object message) { Write(LogType.Log, tag + ": " + message); }
        public void LogWarning(string tag, object message) { Write(LogType.Warning, tag + ": " + message); }
        public void LogError(string tag, object message) { Write(LogType.Error, tag + ": " + message); }
    }

    public static class Debug
    {
        static readonly ConsoleLogger _logger = new ConsoleLogger();

        /// <summary>Not a Unity member: set by the start or a test to keep the console quiet.</summary>
        public static bool quiet;

        public static ILogger unityLogger { get { return _logger; } }
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { _logger.Write(LogType.Log, Convert.ToString(message)); }
        public static void LogWarning(object message) { _logger.Write(LogType.Warning, Convert.ToString(message)); }
        public static void LogError(object message) { _logger.Write(LogType.Error, Convert.ToString(message)); }

        public static void LogException(Exception exception)
        {
            Player.exceptions.Add(exception);
            _logger.Write(LogType.Exception, exception.ToString());
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
