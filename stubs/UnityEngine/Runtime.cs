// Stand-in for Unity's UnityEngine runtime services (Time, Input, Screen, Debug, Application,
// PlayerPrefs, Resources, assets, AudioSource, Animator, Canvas, attributes): plain versions of the
// members the game and the console player call, not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public const float frameSeconds = 1f / 30f;
        public static float timeScale = 1f;
        /// <summary>
        /// Every frame counts as exactly 1/30 second scaled by timeScale; Unity measures the real
        /// time since the last frame.
        /// </summary>
        public static float deltaTime { get { return frameSeconds * timeScale; } }
        public static float unscaledDeltaTime { get { return frameSeconds; } }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        internal static void Advance() { time += deltaTime; realtimeSinceStartup += frameSeconds; }
        internal static void Reset() { timeScale = 1f; time = 0; realtimeSinceStartup = 0; }
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Space, Return, Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position, deltaPosition;
    }

    /// <summary>What the player feeds for one frame: keys held down, the mouse, touches.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool mouseDown, mouseHeld, mouseUp;
        public static Vector3 mousePosition;
        public static readonly List<Touch> touches = new List<Touch>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is ever reported and other buttons always give false, unlike Unity, which
        /// reports the right and middle buttons too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        internal static void Clear() { keysDown.Clear(); mouseDown = mouseUp = false; touches.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size with the safe area covering the whole screen; Unity reports the
        /// actual display.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
        public static Rect safeArea = new Rect(0, 0, 1080, 1920);
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        static void Write(string level, object message) { Console.Error.WriteLine(level + ": " + message); }
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception, Object context = null) { Write("Exception", exception); }
    }

    public static class Application
    {
        public static string version = "1.0.0";
        public static string identifier = "com.example.storygame";
        public static string persistentDataPath { get { return Engine.DataPath; } }
        /// <summary>
        /// Prints the URL instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
    }

    /// <summary>Kept in a file in persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
        static string FilePath { get { return Path.Combine(Engine.DataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        static void Write(string key, object value)
        {
            values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
        public static void SetInt(string key, int value) { Write(key, value); }
        public static void SetString(string key, string value) { Write(key, value ?? string.Empty); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
    }

    /// <summary>
    /// Resources over the Resources/ folder and the prefabs the player registers. Text and JSON files
    /// are TextAssets, PNGs Sprites, WAVs AudioClips; an asset is loaded once and then shared.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<Type, string[]> extensions = new Dictionary<Type, string[]>
        {
            { typeof(TextAsset), new[] { ".txt", ".json" } },
            { typeof(Sprite), new[] { ".png" } },
            { typeof(AudioClip), new[] { ".wav" } },
        };

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path)
        {
            return Load(path, typeof(GameObject)) ?? Load(path, typeof(AudioClip)) ?? Load(path, typeof(Sprite)) ?? Load(path, typeof(TextAsset));
        }

        static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return Engine.prefabs.TryGetValue(path, out var prefab) ? prefab : null;
            if (!extensions.ContainsKey(type)) return null;
            foreach (var extension in extensions[type])
            {
                var file = Path.Combine(Engine.ResourcesPath, path + extension);
                if (File.Exists(file)) return LoadFile(file);
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var single = Load<T>(path);
            if (single) return new[] { single };
            var folder = Path.Combine(Engine.ResourcesPath, path);
            if (!Directory.Exists(folder) || !extensions.ContainsKey(typeof(T))) return new T[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => extensions[typeof(T)].Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => (T)LoadFile(f)).OrderBy(a => a.name, StringComparer.Ordinal).ToArray();
        }

        static Object LoadFile(string file)
        {
            file = Path.GetFullPath(file);
            if (cache.TryGetValue(file, out var asset)) return asset;
            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": asset = new Sprite(new Texture2D(file) { name = name }) { name = name }; break;
                case ".wav": asset = new AudioClip(file) { name = name }; break;
                default: asset = new TextAsset(File.ReadAllText(file)) { name = name }; break;
            }
            return cache[file] = asset;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Texture2D : Object
    {
        readonly string file;
        StbImageSharp.ImageResult image;
        internal Texture2D(string file) { this.file = file; }

        StbImageSharp.ImageResult Image
        {
            get
            {
                if (image == null)
                    using (var stream = File.OpenRead(file))
                        image = StbImageSharp.ImageResult.FromStream(stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return image;
            }
        }

        public int width { get { return Image.Width; } }
        public int height { get { return Image.Height; } }

        // y counts from the bottom row, as in Unity.
        public Color GetPixel(int x, int y)
        {
            // No clamping or wrapping of out-of-range coordinates, unlike Unity, which applies the
            // texture's wrap mode; here an x past the width reads from the next row.
            int i = ((Image.Height - 1 - y) * Image.Width + x) * 4;
            var d = Image.Data;
            return new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Sprite(Texture2D texture) { this.texture = texture; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        internal AudioClip(string file)
        {
            using (var reader = new NAudio.Wave.WaveFileReader(file)) length = (float)reader.TotalTime.TotalSeconds;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name = "Material") { this.name = name; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out var v) ? v : 0f; }
        public void SetFloat(string property, float value) { floats[property] = value; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute, loop;
        public float volume = 1f;
        public float time;
        public bool isPlaying { get; private set; }
        bool paused;

        // The speaker: a clip started on a source that is not muted is printed.
        public void Play()
        {
            time = 0; isPlaying = clip; paused = false;
            if (isPlaying && !mute) Console.WriteLine("play " + clip.name);
        }
        public void Pause() { paused = isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= paused; paused = false; }
        public void Stop() { isPlaying = paused = false; time = 0; }

        // Time advances while playing and goes back to 0 at the clip's end.
        internal void Advance(float seconds)
        {
            if (!isPlaying || !clip) return;
            time += seconds;
            if (time >= clip.length)
            {
                time = loop && clip.length > 0 ? time % clip.length : 0;
                isPlaying = loop;
            }
        }
    }

    public class Animator : Behaviour
    {
        public string state;
        public void Play(string stateName) { state = stateName; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera found whatever its tag, whereas Unity's main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
        public float scaleFactor = 1f;
        public static void ForceUpdateCanvases() { Layout.Run(); }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public static class RectTransformUtility
    {
        /// <summary>The rect of sizeDelta centred on position.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            // cam is ignored and position is read directly as screen coordinates, with no scale or
            // pivot offset; Unity maps the point through the camera into the rect's local space.
            var centre = (Vector2)rect.position;
            return Math.Abs(screenPoint.x - centre.x) <= rect.sizeDelta.x / 2 && Math.Abs(screenPoint.y - centre.y) <= rect.sizeDelta.y / 2;
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type;
        public RequireComponent(Type type) { m_Type = type; }
    }
}
