// Stand-in for the Unity engine's runtime services (Debug, Application, PlayerPrefs, Time, Input, Screen, scenes): not Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged, with its type; the tests read it.</summary>
        public static event Action<LogType, string> Logged;

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string line = type == LogType.Warning ? "[Warning] " + text : type == LogType.Error || type == LogType.Exception ? "[Error] " + text : text;
            Console.WriteLine(line);
            Logged?.Invoke(type, text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context is dropped here. Unity's console uses it to pick out the object when the
        /// line is selected.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace); }
    }

    public static class Application
    {
        public static event Action<string> UrlOpened;
        /// <summary>The folder exists, as in Unity.</summary>
        public static string persistentDataPath { get { return Directory.CreateDirectory(Settings.DataFolder).FullName; } }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Player_Data"); } }
        public static bool isMobilePlatform { get { return Environment.GetEnvironmentVariable("CITY_MOBILE") == "1"; } }
        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
            UrlOpened?.Invoke("[OpenURL] " + url);
        }
        public static void ExternalCall(string functionName, params object[] args)
        {
            string line = "[ExternalCall] " + functionName + "(" + string.Join(", ", args.Select(Describe)) + ")";
            Console.WriteLine(line);
            UrlOpened?.Invoke(line);
        }
        private static string Describe(object arg)
        {
            if (arg is System.Collections.IEnumerable e && !(arg is string))
                return "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]";
            return Convert.ToString(arg, CultureInfo.InvariantCulture);
        }
        public static void Quit() { Engine.Quit(); }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Settings.DataFolder, "PlayerPrefs.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        /// <summary>
        /// Every set writes the whole file at once here. Unity keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        private static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue;
        }
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'f' ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Settings.DataFolder);
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
    }

    public static class Time
    {
        public static float time { get { return Engine.TimeNow; } }
        public static float deltaTime { get { return Engine.DeltaTime; } }
        public static float unscaledDeltaTime { get { return timeScale == 0f ? Engine.RealDelta : Engine.DeltaTime / timeScale; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
        F1 = 282, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static int touches;
        private static int touchFrames;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static int touchCount { get { return touches; } }

        // The player's and the tests' side.
        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        /// <summary>One touch on the screen, seen for the next frame.</summary>
        public static void Touch() { touches = 1; touchFrames = 2; }
        public static void ResetAll() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touches = 0; touchFrames = 0; }
        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            if (touchFrames > 0 && --touchFrames == 0) touches = 0;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed in this stub. Unity reports the current window or screen resolution.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// This does nothing here; Unity switches to the quality level at the given index.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public static class ScalableBufferManager
    {
        /// <summary>
        /// This does nothing here; Unity rescales its dynamic-resolution render buffers.
        /// </summary>
        public static void ResizeBuffers(float widthScale, float heightScale) { }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        private static readonly List<string> labels = new List<string>();
        /// <summary>The labels drawn in the last OnGUI pass.</summary>
        public static IReadOnlyList<string> Labels { get { return labels; } }
        internal static void BeginPass() { labels.Clear(); }
        /// <summary>
        /// This only records the text for the tests. Unity draws it on screen during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text) { labels.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() { return new Scene { name = Engine.CurrentScene }; }
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        /// <summary>
        /// The mode is ignored, so an additive load acts as a single one. Unity keeps the scenes
        /// already loaded open when given Additive.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName); }
        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
        internal static void ClearListeners() { sceneLoaded = null; }
    }
}

namespace StandIn
{
    /// <summary>The settings that the stand-in reads from the environment.</summary>
    public static class Settings
    {
        public static string DataFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("CITY_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "MetaGlobal", "City");
                return dir;
            }
        }

        /// <summary>CITY_SERVER: where every request goes, or null to use URLs as written.</summary>
        public static string Server { get { string s = Environment.GetEnvironmentVariable("CITY_SERVER"); return string.IsNullOrEmpty(s) ? null : s.TrimEnd('/'); } }

        /// <summary>Sends a URL to CITY_SERVER, keeping its path and query.</summary>
        public static string Redirect(string url)
        {
            string server = Server;
            if (server == null || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return url;
            Uri target = new Uri(server);
            string scheme = uri.Scheme == "ws" || uri.Scheme == "wss" ? (target.Scheme == "https" ? "wss" : "ws") : target.Scheme;
            return scheme + "://" + target.Authority + uri.PathAndQuery;
        }
    }
}
