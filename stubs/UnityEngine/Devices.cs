// Stand-in of the Unity engine (not Unity's code): the clock, the input devices, the screen and
// platform settings that the host sets, PlayerPrefs kept in a file, and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Time {
        static float _deltaTime;
        internal static bool inFixedStep;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static float timeScale { get; set; } = 1;

        /// <summary>
        /// A frame's step is used whole, with no cap on deltaTime like Unity's
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt) {
            unscaledDeltaTime = dt;
            _deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += _deltaTime;
            frameCount++;
        }
        internal static void Reset() { _deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = 0; frameCount = 0; timeScale = 1; }
    }

    public struct Touch {
        public Vector2 position { get; set; }
    }

    public class Event {
        public bool shift { get; set; }
    }

    /// <summary>The host holds keys, sets axes, joysticks and touches; a key is down on the
    /// first frame it is held.</summary>
    public static class Input {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static string[] joystickNames = new string[0];
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool touchSupported { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
        /// <summary>
        /// An axis name that was never set reads 0 here, whereas Unity throws an ArgumentException
        /// for an axis missing from its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static string[] GetJoystickNames() => joystickNames;

        internal static void EndFrame() => heldBefore = new HashSet<KeyCode>(held);
        internal static void Reset() {
            held.Clear(); heldBefore.Clear(); axes.Clear();
            joystickNames = new string[0]; touches = new Touch[0]; touchSupported = false;
        }
    }

    public static class Screen {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions { get; set; } = {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };
        /// <summary>
        /// The new size shows in width and height at once, whereas Unity applies a resolution
        /// change only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public static class Application {
        public static bool isMobilePlatform { get; set; }
        public static bool isWebPlayer { get; set; }
        public static bool isEditor { get; set; }
    }

    public static class QualitySettings {
        static int level = 3;
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public static class Cursor {
        public static bool visible { get; set; } = true;
    }

    /// <summary>Kept in memory and written to <see cref="path"/> by Save; a new run reads the
    /// file back. The path is the UNITY_PLAYERPREFS environment variable, else PlayerPrefs.prefs
    /// in the working folder.</summary>
    public static class PlayerPrefs {
        public static string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "PlayerPrefs.prefs";
        static Dictionary<string, object> loaded;
        static Dictionary<string, object> Data => loaded ??= Read();

        static Dictionary<string, object> Read() {
            Dictionary<string, object> d = new Dictionary<string, object>();
            if (File.Exists(path))
                foreach (string[] p in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 3))
                    d[p[0]] = p[1] == "i" ? int.Parse(p[2], CultureInfo.InvariantCulture) : (object)float.Parse(p[2], CultureInfo.InvariantCulture);
            return d;
        }

        internal static void Unload() => loaded = null;
        public static int GetInt(string key, int defaultValue) => Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Data.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => Data[key] = value;
        public static void SetFloat(string key, float value) => Data[key] = value;
        public static void DeleteAll() => Data.Clear();
        public static void Save() =>
            File.WriteAllLines(path, Data.Select(kv => kv.Key + (kv.Value is int i ? "\ti\t" + i.ToString(CultureInfo.InvariantCulture) : "\tf\t" + ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture))));
    }

    public static class Debug {
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) { Engine.errors.Add(exception); Console.Error.WriteLine(exception); }
        // Lines are drawn only in Unity's scene view; there is nothing to draw here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
