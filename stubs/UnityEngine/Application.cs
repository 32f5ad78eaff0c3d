// Stand-in for the Unity engine (UnityEngine core): Application, Screen, Debug, PlayerPrefs (JSON file in the data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                // Unity picks a fixed per-platform folder; this stub reads GAME_DATA_PATH, falls
                // back to a GameData folder under the working directory, and creates the folder on
                // every read.
                var p = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "GameData") : env);
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>As on a phone, inside the app: WWW serves it from the app's StreamingAssets folder.</summary>
        public static string streamingAssetsPath => "jar:file://" + dataPath + "!/assets";
        /// <summary>
        /// Always Android here, whatever the host, unlike Unity, which reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.local.puzzle";
        public static string productName { get; set; } = "Puzzle";
        public static string companyName { get; set; } = "Local";
        public static string unityVersion => "2019.4.0f1";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>Settable (not Unity API) so tests can take the network away.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            // The callback gets a fixed identifier with tracking off on the next EngineLoop step,
            // not one read from the device.
            EngineLoop.Post(() => callback?.Invoke("00000000-0000-4000-8000-000000000001", false, ""));
            return true;
        }
        // quits at the end of the current frame, as the player does (EngineLoop.IsQuitting turns true then)
        public static void Quit() => EngineLoop.RequestQuit();
        /// <summary>
        /// exitCode is ignored in this stub, while Unity uses it as the process exit code.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.RequestQuit();

        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stack, type); } catch (Exception e) { Console.Out.WriteLine("[Exception] in logMessageReceived: " + e.Message); }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Always the whole screen here, while Unity leaves out notches and other cut-outs.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();
        public static bool isDebugBuild => false;
        static readonly object s_lock = new object();

        static void Write(LogType type, object message)
        {
            string text = message is string s ? s : message?.ToString() ?? "Null";
            // filterLogType is never checked, so every type is printed while logging is enabled,
            // while Unity skips types the filter excludes.
            if (unityLogger.logEnabled)
            {
                string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
                lock (s_lock) Console.Out.WriteLine(prefix + text);
            }
            // Listeners get an empty stack trace, where Unity passes the call stack.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Write(LogType.Exception, Describe(exception));
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, Describe(exception));
        // the exception with its stack, without the reflection frames of the engine's own calls
        static string Describe(Exception e)
        {
            if (e == null) return "Null";
            var lines = e.ToString().Split('\n');
            var sb = new StringBuilder();
            foreach (var l in lines)
                if (!l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains(" System.RuntimeMethodHandle.")) sb.Append(l.TrimEnd('\r')).Append('\n');
            return sb.ToString().TrimEnd();
        }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }
        /// <summary>
        /// Break and DrawLine do nothing here, while in Unity they pause the Editor and draw in the
        /// Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.json, written on every change, reloaded when the path changes.</summary>
    public static class PlayerPrefs
    {
        static JObject s_data;
        internal static void Forget() { s_data = null; s_path = null; }
        static string s_path;

        static JObject Data
        {
            get
            {
                var p = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_data == null || p != s_path)
                {
                    s_path = p;
                    try { s_data = File.Exists(p) ? JObject.Parse(File.ReadAllText(p)) : new JObject(); }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file, starting empty: " + e.Message); s_data = new JObject(); }
                }
                return s_data;
            }
        }
        /// <summary>
        /// Each change rewrites the whole file at once, unlike Unity, which writes PlayerPrefs to
        /// disk only on Save or on quit.
        /// </summary>
        static void Set(string key, JToken v) { Data[key] = v; Save(); }
        static JToken Get(string key, JTokenType type) { var t = Data[key]; return t != null && t.Type == type ? t : null; }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
        public static int GetInt(string key, int defaultValue = 0) { var t = Get(key, JTokenType.Integer); return t != null ? (int)t : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { var t = Get(key, JTokenType.Float); return t != null ? (float)t : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { var t = Get(key, JTokenType.String); return t != null ? (string)t : defaultValue; }
        public static bool HasKey(string key) => Data[key] != null;
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.RemoveAll(); Save(); }
        public static void Save()
        {
            var d = Data;
            try { File.WriteAllText(s_path, d.ToString()); } catch (IOException e) { Debug.LogWarning("PlayerPrefs: cannot save: " + e.Message); }
        }
    }
}
