// Stand-in for the engine's platform API (UnityEngine): Time, Input (state set by the host through
// EngineHost), KeyCode, Screen, Application, Debug (to standard error), Resources and TextAsset.
// Resources reads Application.dataPath + "/Resources/": text files give a TextAsset, .png/.jpg a
// Texture2D, .mat a blank Material; a prefab that is not shipped gives an empty placeholder
// GameObject named after the path's last segment (a name ending in "Material" a blank Material).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        // Counted from the host's frames, so a headless run is repeatable.
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// This is the same value as time, so it never restarts from zero; Unity resets
        /// timeSinceLevelLoad whenever a new scene loads.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }

        internal static void Advance(float dt) {
            frameCount++;
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            // The step is not capped here; Unity limits deltaTime to Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Period = 46, Alpha1 = 49, Alpha2, Alpha3,
        LeftBracket = 91, RightBracket = 93,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, Home = 278, F1 = 282, F2, F5 = 286, F8 = 289, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public struct Touch
    {
        public int fingerId;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_prev = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool mousePresent { get { return true; } }
        // The host has no touch screen, so no touch is ever down.
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentOutOfRangeException(nameof(index)); }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
        public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return s_down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }

        // The host has keys and a pointer but no wheel or stick: every axis rests at zero.
        public static float GetAxis(string axisName) { return 0f; }

        internal static void Set(KeyCode key, bool down) { if (down) s_held.Add(key); else s_held.Remove(key); }

        internal static void Latch() {
            s_down.Clear(); s_up.Clear();
            foreach (var k in s_held) if (!s_prev.Contains(k)) s_down.Add(k);
            foreach (var k in s_prev) if (!s_held.Contains(k)) s_up.Add(k);
        }

        internal static void EndFrame() { s_prev.Clear(); s_prev.UnionWith(s_held); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 pixels at 96 dpi; Unity reports the real window or screen.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 96f; } }
    }

    public static class Application
    {
        internal static bool s_quit;

        static string Dir(string env, string fallback) {
            var v = Environment.GetEnvironmentVariable(env);
            return (string.IsNullOrEmpty(v) ? Path.Combine(AppContext.BaseDirectory, fallback) : v).Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>
        /// Taken from GAME_APP_DIR, or else a Data folder beside the executable; in Unity dataPath
        /// is read-only and set by the platform and install location.
        /// </summary>
        public static string dataPath { get { return Dir("GAME_APP_DIR", "Data"); } }
        public static string persistentDataPath { get { return Dir("GAME_DATA_DIR", "Persistent"); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// Only logs the address; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// Only raises a flag for the host to read; in a built player Unity shuts the application
        /// down.
        /// </summary>
        public static void Quit() { s_quit = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public static class GUIUtility
    {
        public static int hotControl;
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { using (var r = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true)) return r.ReadToEnd(); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
        static readonly string[] s_text = { ".txt", ".json", ".bytes", ".sion", ".xml", ".csv" };
        static readonly string[] s_image = { ".png", ".jpg", ".jpeg" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // Each asset is loaded once and then shared, as the engine does.
        static Object Load(string path, Type type) {
            string key = type.Name + ":" + Application.dataPath + "/" + path;
            if (s_loaded.TryGetValue(key, out var found) && found) return found;
            var res = Read(path, type);
            if (res != null) s_loaded[key] = res;
            return res;
        }

        static Object Read(string path, Type type) {
            string baseName = Application.dataPath + "/Resources/" + path;
            string leaf = path.Substring(path.LastIndexOf('/') + 1);
            bool wantText = type == typeof(Object) || type == typeof(TextAsset);
            bool wantImage = type == typeof(Object) || typeof(Texture).IsAssignableFrom(type);
            if (wantText) foreach (var ext in s_text) if (File.Exists(baseName + ext)) return new TextAsset(File.ReadAllBytes(baseName + ext)) { name = leaf };
            if (wantImage) foreach (var ext in s_image) if (File.Exists(baseName + ext)) {
                var tex = new Texture2D(2, 2) { name = leaf };
                tex.LoadImage(File.ReadAllBytes(baseName + ext));
                return tex;
            }
            bool named = leaf.EndsWith("Material", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(Material) || (type == typeof(Object) && (named || File.Exists(baseName + ".mat"))))
                // The atlas texture behind a material is art: a blank texture of an atlas's size.
                return new Material((Shader)null) { name = leaf, mainTexture = new Texture2D(2048, 2048) { name = leaf } };
            if (type == typeof(Object) || type == typeof(GameObject))
                return new GameObject(leaf, false, true) { m_placeholder = true };
            // Missing art of any other kind is a blank asset of that kind.
            if (typeof(Object).IsAssignableFrom(type) && type != typeof(TextAsset) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) {
                var o = (Object)Activator.CreateInstance(type);
                o.name = leaf;
                return o;
            }
            return null;
        }

        /// <summary>
        /// Frees nothing and returns void; Unity's version unloads unreferenced assets and returns
        /// an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }
}
