// Stand-in for UnityEngine's services: Time, Debug, PlayerPrefs, Application, SystemInfo, Screen, Input, KeyCode, Random, JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get { return EngineHost.FrameTime * timeScale; } }
        public static float time { get { return (float)EngineHost.time; } }
        public static float realtimeSinceStartup { get { return (float)EngineHost.unscaledTime; } }
        public static int renderedFrameCount { get { return EngineHost.frameCount; } }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return EngineHost.DebugBuild; } }
        /// <summary>
        /// Messages go to standard output rather than to Unity's log, with warnings, errors and
        /// exceptions marked only by a text prefix.
        /// </summary>
        public static void Log(object message) { Console.Out.WriteLine(Str(message)); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Str(message)); }
        public static void LogError(object message) { Console.Out.WriteLine("Error: " + Str(message)); }
        public static void LogException(Exception exception) { Console.Out.WriteLine("Exception: " + exception); }
        static string Str(object o) { return o == null ? "Null" : o.ToString(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string FilePath { get { return Path.Combine(EngineHost.DataDir, "playerprefs.json"); } }

        internal static void Load()
        {
            prefs = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    if (p.Value.ValueKind == JsonValueKind.String) prefs[p.Name] = p.Value.GetString();
                    else if (p.Value.ValueKind == JsonValueKind.Number) prefs[p.Name] = p.Value.GetInt32();
                }
        }
        public static void Save()
        {
            var sb = new StringBuilder("{");
            foreach (var p in prefs)
            {
                if (sb.Length > 1) sb.Append(',');
                sb.Append("\n  ").Append(JsonSerializer.Serialize(p.Key)).Append(": ");
                sb.Append(p.Value is string ? JsonSerializer.Serialize((string)p.Value) : ((int)p.Value).ToString(CultureInfo.InvariantCulture));
            }
            sb.Append("\n}\n");
            Directory.CreateDirectory(EngineHost.DataDir);
            File.WriteAllText(FilePath, sb.ToString());
        }
        /// <summary>
        /// Every set writes the whole file to disk at once, while Unity writes preferences on quit
        /// or when Save is called.
        /// </summary>
        public static void SetInt(string key, int value) { prefs[key] = value; Save(); }
        public static void SetString(string key, string value) { prefs[key] = value ?? ""; Save(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16
    }

    public static class Application
    {
        /// <summary>
        /// The platform, mobile flag, editor flag, version and genuine values are fixed here,
        /// whatever the machine running the code.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath { get { return Path.GetFullPath(EngineHost.DataDir); } }
        public static string dataPath { get { return Path.GetFullPath(EngineHost.DataDir); } }
        public static string version { get { return "1.0"; } }
        public static bool genuine { get { return true; } }
        public static bool genuineCheckAvailable { get { return false; } }
        public static void Quit() { EngineHost.QuitRequested = true; }
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class SystemInfo
    {
        static string id;
        internal static void ResetId() { id = null; }
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id != null) return id;
                var path = Path.Combine(EngineHost.DataDir, "device_id");
                if (File.Exists(path)) id = File.ReadAllText(path).Trim();
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(EngineHost.DataDir);
                    File.WriteAllText(path, id);
                }
                return id;
            }
        }
        public static int graphicsMemorySize { get { return 2048; } }
        public static int systemMemorySize { get { return 4096; } }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        static int w, h;
        internal static void ResetScreen() { w = 1080; h = 1920; }
        static Screen() { ResetScreen(); }
        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static Resolution currentResolution { get { return new Resolution { width = w, height = h }; } }
        /// <summary>
        /// The fullscreen argument is ignored and nothing is resized; only the width and height
        /// later reads return change.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; }
    }

    public struct Touch
    {
        public int fingerId;
        public float pressure, maximumPossiblePressure;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return EngineHost.keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return EngineHost.keysDown.Contains(key); }
        // A pointer event (PointerEventData) stands for a finger on the screen during the frame it is made in.
        internal static int touchFrame = -1;
        public static int touchCount { get { return touchFrame == EngineHost.frameCount ? 1 : 0; } }
        public static bool touchPressureSupported { get { return false; } }
        /// <summary>
        /// At most one touch exists, and it is a default Touch with finger 0 and zero pressure.
        /// </summary>
        public static Touch GetTouch(int index) { if (index >= touchCount) throw new ArgumentException("Index out of bounds."); return new Touch(); }
    }

    public enum KeyCode
    {
        Escape = 27, Comma = 44, Slash = 47, Equals = 61, BackQuote = 96,
        A = 97, B, D = 100, E, F, G, H, I, J, M = 109, N, P = 112, R = 114, S, T, V = 118, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, LeftAlt = 308
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run gives the same sequence until InitState, while Unity seeds
        /// from the clock at startup.
        /// </summary>
        static System.Random rng = new System.Random(0);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static float value { get { return (float)rng.NextDouble(); } }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        /// <summary>
        /// prettyPrint is ignored. Nested classes are written whether or not they are marked
        /// [Serializable], which Unity requires before it writes them.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, 0);
            return sb.ToString();
        }
        static void Write(StringBuilder sb, object v, int depth)
        {
            if (v == null) { sb.Append("null"); return; }
            var t = v.GetType();
            if (v is string) sb.Append(JsonSerializer.Serialize((string)v));
            else if (v is bool) sb.Append((bool)v ? "true" : "false");
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (v is Object) sb.Append("{\"instanceID\":").Append(((Object)v).GetInstanceID()).Append('}');
            else if (v is IList)
            {
                sb.Append('[');
                bool first = true;
                foreach (var x in (IList)v) { if (!first) sb.Append(','); first = false; Write(sb, x, depth + 1); }
                sb.Append(']');
            }
            else
            {
                sb.Append('{');
                bool first = true;
                if (depth < 10)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
                        if (!first) sb.Append(',');
                        first = false;
                        sb.Append('"').Append(f.Name).Append("\":");
                        Write(sb, f.GetValue(v), depth + 1);
                    }
                sb.Append('}');
            }
        }
    }
}
