// Stand-in for the engine's runtime services (Time, Application, Screen, Debug, Input, layers,
// cameras, GUI state, assets, screenshots, profiler figures, JSON, scenes), written from what src/
// calls. Nothing is drawn: GUI and gizmo calls keep only the state the code reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
        internal static void Advance()
        {
            // Each frame advances by a fixed step taken from targetFrameRate (60 when it is
            // unset). A target of 30 gives 1/30 s times timeScale. Unity instead measures the real
            // time between frames.
            unscaledDeltaTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime; unscaledTime += unscaledDeltaTime; frameCount++;
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        /// <summary>The game's own build settings hold this version; it is the one sent to Photon.</summary>
        public static string version { get { return "1.0.4"; } }
        /// <summary>A folder the setting GAME_DATA_PATH can move.</summary>
        public static string persistentDataPath
        {
            get
            {
                // The folder comes from GAME_DATA_PATH or, when that is unset or empty, a
                // game-data folder in the system temp path, and it is created on every read; Unity
                // gives a fixed per-application folder chosen by the platform.
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// The URL is only recorded and logged here, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("[Application.OpenURL] " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, settable fields in this stub, unlike Unity, where width and height are
        /// read-only and follow the real window or display.
        /// </summary>
        public static int width = 1334;
        public static int height = 750;
        public static int sleepTimeout;
    }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged, for host/ to print and tests to read.</summary>
        public static event Action<LogType, string> Logged;
        static void Write(LogType type, object message) { Logged?.Invoke(type, message?.ToString() ?? "Null"); }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
    }

    public enum KeyCode { LeftShift = 304 }
    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>Input that host/ or a test sets: touches, keys held, the mouse position.</summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        internal static void Reset() { touches.Clear(); keysHeld.Clear(); mousePosition = Vector3.zero; }
        internal static void EndFrame() { }
    }

    public struct LayerMask
    {
        /// <summary>The layers of the game's project settings that the code names (host/ sets them).</summary>
        public static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name) { return names.IndexOf(name); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public static Camera main
        {
            get
            {
                // Only the tag and the object's active state are checked here; Unity also skips a
                // Camera component that is disabled.
                foreach (GameObject go in Engine.objects)
                    if (!go.destroyed && go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null) return c;
                    }
                return null;
            }
        }
        /// <summary>A pinhole projection through the camera's transform onto the screen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            // The camera's rect is ignored here, unlike Unity, which maps into the viewport the
            // rect sets. The focal length f is in pixels: with fieldOfView 60 and height 750 it is
            // 375 / tan 30° ≈ 649.5, so a point at local (1, 0, 10) lands at x ≈ 667 + 65 = 732.
            float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float z = Math.Abs(local.z) < 1e-5f ? 1e-5f : local.z;
            return new Vector3(Screen.width / 2f + local.x * f / z, Screen.height / 2f + local.y * f / z, local.z);
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }
    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>A blank texture encodes as a blank PNG of its size.</summary>
        public byte[] EncodeToPNG() { return Png.Blank(Math.Max(width, 1), Math.Max(height, 1)); }
        static Texture2D white;
        public static Texture2D whiteTexture { get { return white ?? (white = new Texture2D(4, 4) { name = "white" }); } }
    }
    public class Sprite : Object { }
    public class Material : Object
    {
        public Material() { }
        /// <summary>
        /// The offset is dropped here, whereas Unity sets it on the material for later reads and
        /// rendering.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 offset) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material _material = new Material();
        public Material sharedMaterial { get { return _material; } set { _material = value; } }
        public int sortingOrder;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum LightShadows { None, Soft }
    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.Soft;
    }

    public class GUIStyleState { public Color textColor; public Texture2D background; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
    }

    /// <summary>Immediate-mode GUI: keeps the colours and the last texts labelled, draws nothing.</summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static readonly List<string> labels = new List<string>();
        public static void Label(Rect position, string text, GUIStyle style) { Keep(text); }
        public static void DrawTexture(Rect position, Texture image) { }
        static void Keep(string text) { if (labels.Count > 64) labels.RemoveAt(0); labels.Add(text); }
    }
    public static class Gizmos
    {
        public static Color color;
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size (a relative name lands under persistentDataPath).</summary>
        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once and holds no pixels of the frame, whereas Unity captures
            // the rendered frame and writes it only after that frame ends.
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            File.WriteAllBytes(path, Png.Blank(Screen.width, Screen.height));
            Debug.Log("[ScreenCapture] " + path);
        }
    }

    static class Png
    {
        internal static byte[] Blank(int width, int height)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++) { raw.WriteByte(0); raw.Write(new byte[width * 3], 0, width * 3); }
            var z = new MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Be(ihdr, 0, width); Be(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void Be(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return ~c;
        }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; Be(head, 0, data.Length);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type); Array.Copy(t, 0, head, 4, 4);
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            var crcIn = new byte[4 + data.Length]; Array.Copy(t, crcIn, 4); Array.Copy(data, 0, crcIn, 4, data.Length);
            var crc = new byte[4]; Be(crc, 0, (int)Crc(crcIn)); s.Write(crc, 0, 4);
        }
    }

    /// <summary>Reads and writes public and [SerializeField] fields by name, as the engine does.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            object obj = Activator.CreateInstance(type, true);
            Fill(JsonNode.Parse(json) as JsonObject, obj);
            return obj;
        }
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return ToNode(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var list = new List<FieldInfo>();
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly) list.Add(f);
            return list;
        }
        static void Fill(JsonObject node, object obj)
        {
            if (node == null) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
                if (node.TryGetPropertyValue(f.Name, out JsonNode v) && v != null)
                {
                    object value = Convert(v, f.FieldType);
                    if (value != null || !f.FieldType.IsValueType) f.SetValue(obj, value);
                }
        }
        static object Convert(JsonNode v, Type t)
        {
            try
            {
                if (t == typeof(string)) return v is JsonValue sv && sv.TryGetValue(out string s) ? s : v.ToJsonString();
                if (t.IsEnum) return Enum.ToObject(t, v.GetValue<JsonElement>().GetInt64());
                if (t.IsPrimitive || t == typeof(decimal))
                {
                    JsonElement e = v.GetValue<JsonElement>();
                    if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
                    if (e.ValueKind == JsonValueKind.String) return System.Convert.ChangeType(double.Parse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture), t);
                    return System.Convert.ChangeType(e.GetDouble(), t);
                }
                if (t.IsArray)
                {
                    var arr = v as JsonArray; if (arr == null) return null;
                    Array a = Array.CreateInstance(t.GetElementType(), arr.Count);
                    for (int i = 0; i < arr.Count; i++) a.SetValue(arr[i] == null ? null : Convert(arr[i], t.GetElementType()), i);
                    return a;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var arr = v as JsonArray; if (arr == null) return null;
                    var list = (System.Collections.IList)Activator.CreateInstance(t);
                    foreach (JsonNode e in arr) list.Add(e == null ? null : Convert(e, t.GetGenericArguments()[0]));
                    return list;
                }
                // Nested class fields are filled whether or not their type carries [Serializable],
                // which Unity's JsonUtility requires before it reads or writes such a field.
                object o = Activator.CreateInstance(t, true);
                Fill(v as JsonObject, o);
                return o;
            }
            catch (Exception) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
        }
        static JsonNode ToNode(object o)
        {
            switch (o)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(System.Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case System.Collections.IEnumerable list:
                    var arr = new JsonArray();
                    foreach (object x in list) arr.Add(ToNode(x));
                    return arr;
            }
            if (o.GetType().IsPrimitive) return JsonValue.Create(System.Convert.ToDecimal(o));
            var obj = new JsonObject();
            foreach (FieldInfo f in Fields(o.GetType())) obj[f.Name] = ToNode(f.GetValue(o));
            return obj;
        }
    }

    /// <summary>The legacy networking API's player: this machine's own address.</summary>
    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
    public struct NetworkPlayer
    {
        public string ipAddress
        {
            get
            {
                try
                {
                    foreach (var a in System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()))
                        if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) return a.ToString();
                }
                catch (Exception) { }
                return System.Net.IPAddress.Loopback.ToString();
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Live readings of this process: the managed bytes in use, the memory committed to the process
    /// (the managed heap lives in it; the runtime gives no live figure of the heap's own share) and its
    /// reserved address space. Used never tops committed, nor committed reserved.</summary>
    public static class Profiler
    {
        /// <summary>
        /// Allocated memory and the mono heap size both return the same private-memory figure here,
        /// whereas Unity reports them from separate pools, the engine's allocations and the managed
        /// heap.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() { return Committed(); }
        public static long GetTotalReservedMemoryLong() { using (var p = System.Diagnostics.Process.GetCurrentProcess()) return p.VirtualMemorySize64; }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetMonoHeapSizeLong() { return Committed(); }
        static long Committed() { using (var p = System.Diagnostics.Process.GetCurrentProcess()) return p.PrivateMemorySize64; }
    }
}
