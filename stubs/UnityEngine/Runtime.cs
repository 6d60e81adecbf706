// Stand-in for the game engine's runtime services (UnityEngine): input, GUI events, clipboard,
// URL opening, player preferences, JSON, textures, sprites, shaders and materials; and EngineLoop,
// a stand-in-only runner used by the example and the tests to run a frame or send a GUI event.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>Keys the host holds down.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    public enum EventType { KeyDown, KeyUp, Used }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool control { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Application
    {
        public static readonly List<string> OpenedUrls = new();

        /// <summary>
        /// Only records the URL and prints it, unlike Unity, which opens it in the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }
    }

    /// <summary>
    /// Values live only in memory for the process, unlike Unity, which saves them to persistent
    /// storage.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new();
        private static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new()
        {
            ContractResolver = new FieldsOnlyResolver()
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        /// <summary>Public fields only, as the engine's serializer.</summary>
        private class FieldsOnlyResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override List<System.Reflection.MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Cast<System.Reflection.MemberInfo>().ToList();
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        /// <summary>
        /// Empty body, unlike Unity, where Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Takes the size from the PNG header (IHDR width and height, big-endian).</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the size is read and the pixels stay default, unlike Unity, which decodes the
            // image data.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            _pixels = new Color[width * height];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect };
    }

    public class Shader : Object
    {
        private static readonly string[] BuiltIn = { "TextMeshPro/Sprite", "TextMeshPro/Distance Field", "UI/Default", "Sprites/Default" };
        /// <summary>
        /// Only these four names are found, unlike Unity, which finds any shader included in the
        /// build.
        /// </summary>
        public static Shader Find(string name) => BuiltIn.Contains(name) ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; }
        public Texture mainTexture { get; set; }
    }

    public class Font : Object { }

    /// <summary>Stand-in only: the host's frame loop and GUI event delivery.</summary>
    public static class EngineLoop
    {
        private static IEnumerable<MonoBehaviour> Active() =>
            Object.Live.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();

        /// <summary>Start once for each new behaviour, then Update and LateUpdate on active ones.</summary>
        public static void RunFrame()
        {
            foreach (var b in Active().Where(b => !b.Started))
            {
                b.Started = true;
                b.Send("Start");
            }
            foreach (var b in Active()) if (b) b.Send("Update");
            foreach (var b in Active()) if (b) b.Send("LateUpdate");
        }

        /// <summary>Sets Event.current and calls OnGUI; a focused input field then takes the event unless it was used.</summary>
        public static void SendEvent(Event e)
        {
            Event.current = e;
            foreach (var b in Active()) if (b) b.Send("OnGUI");
            foreach (var field in Object.Live.OfType<TMPro.TMP_InputField>().Where(f => f.isFocused).ToList())
                field.ProcessEvent(e);
        }
    }
}
