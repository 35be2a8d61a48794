// Stand-in for the Unity engine's services (plain: PlayerPrefs in a file, Application, SystemInfo, Screen, Camera, Input set by the host, Resources from the game's folder, WWW over HttpClient).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, JsonElement> Data
        {
            get
            {
                if (data == null)
                    data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return data;
            }
        }
        internal static void Reload() => data = null;
        /// <summary>
        /// Every set writes the whole file to disk at once, unlike Unity, which keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object v) { Data[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        // A float is kept as {"f": value}, so it stays apart from an int, as the engine keeps the types apart.
        public static void SetFloat(string key, float value) => Set(key, new Dictionary<string, float> { ["f"] = value });
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Data.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Object && e.TryGetProperty("f", out var f) ? f.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian,
        Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string dataPath_;
        /// <summary>Env var GAME_DATA_PATH, or a "data" folder under the working directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath_ == null)
                {
                    var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    dataPath_ = Path.GetFullPath(string.IsNullOrEmpty(p) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : p);
                }
                Directory.CreateDirectory(dataPath_);
                return dataPath_;
            }
        }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// Settable here, with a fixed default, unlike Unity, where it is read-only and comes from
        /// the project settings.
        /// </summary>
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Always false here, unlike Unity, where it is true when the game runs in the Editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>Set once the game has asked to quit (the scene has then had OnApplicationQuit).</summary>
        public static bool QuitRequested { get; private set; }
        /// <summary>Addresses the game asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Only sets the flag and sends OnApplicationQuit once, unlike Unity, where the player
        /// stops; here the program keeps running and QuitRequested is the only record of the
        /// request.
        /// </summary>
        public static void Quit() { if (!QuitRequested) { QuitRequested = true; Engine.SendToAll("OnApplicationQuit"); } }
        [Obsolete] public static void LoadLevel(int index) => Engine.QueueSceneLoad(index);
        internal static void ResetState() { QuitRequested = false; OpenedUrls.Clear(); dataPath_ = null; }
    }

    public static class SystemInfo
    {
        /// <summary>A random id kept in the data folder, so it stays the same for one installation.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "device_id");
                if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(f).Trim();
            }
        }
        /// <summary>Env var DEVICE_MODEL, or a generic phone.</summary>
        public static string deviceModel { get; set; } = Environment.GetEnvironmentVariable("DEVICE_MODEL") ?? "Generic Phone";
        /// <summary>
        /// A fixed, settable string here, unlike Unity, which reports the system it is running on.
        /// </summary>
        public static string operatingSystem { get; set; } = "Android OS 8.0.0 / API-26";
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with fixed defaults, unlike Unity, where the size is read-only and comes from
        /// the display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>An orthographic camera: world units to screen pixels by its size and position.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public float aspect => (float)Screen.width / Screen.height;
        float UnitsPerPixel => 2 * orthographicSize / Screen.height;
        /// <summary>
        /// Treats the camera as orthographic and unrotated, unlike Unity, which applies the
        /// camera's rotation and projection mode; at 1920×1080 with size 5, one pixel is 10/1080 ≈
        /// 0.0093 units, so pixel x 1920 lands about 8.9 units right of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>Pointer and keys, set by the host; "down"/"up" flags last one frame.</summary>
    public static class Input
    {
        static bool pointer, pointerDown, pointerUp;
        static Vector3 pointerPos, lastPos;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        // host side
        public static void SetPointer(bool isDown, Vector3 screenPos)
        {
            if (isDown && !pointer) pointerDown = true;
            if (!isDown && pointer) pointerUp = true;
            lastPos = pointerPos; pointer = isDown; pointerPos = screenPos;
        }
        public static void PressKey(KeyCode key) { down.Add(key); up.Add(key); }
        internal static void EndFrame() { pointerDown = pointerUp = false; down.Clear(); up.Clear(); lastPos = pointerPos; }
        internal static void Reset() { EndFrame(); pointer = false; pointerPos = lastPos = Vector3.zero; held.Clear(); }

        // game side
        public static Vector3 mousePosition => pointerPos;
        /// <summary>
        /// Only the left button (0) is tracked here, unlike Unity, which also reports buttons 1 and
        /// 2.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && pointer;
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) { var o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = ""; return o; }
    }

    /// <summary>Assets under the Resources folder beside the program: text files as TextAssets, JSON files as settings assets, images as blank sprites.</summary>
    public static class Resources
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".gif" };
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out var o) && o) return o;
            var files = Files(path).ToList();
            foreach (var f in files)
            {
                o = FromFile(f, type);
                if (o != null) return cache[(path, type)] = o;
            }
            return null;
        }
        internal static void ClearCache() => cache.Clear();

        static IEnumerable<string> Files(string path)
        {
            var full = Path.Combine(Root, path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            var stem = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal);
        }

        static Object FromFile(string f, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(f);
            bool image = images.Contains(Path.GetExtension(f).ToLowerInvariant());
            if (image)
            {
                // An image gives a blank sprite or a 1×1 texture that carries only the file's
                // name, unlike Unity, which loads the picture itself.
                if (type.IsAssignableFrom(typeof(Sprite))) return Sprite.Blank(name);
                if (type.IsAssignableFrom(typeof(Texture2D))) return new Texture2D(1, 1) { name = name };
                return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonMapper.Fill(so, JsonDocument.Parse(File.ReadAllText(f)).RootElement);
                so.name = name;
                return so;
            }
            if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(f)) { name = name };
            return null;
        }
    }

    /// <summary>Maps JSON fields onto an object's public and [SerializeField] fields, as the engine's serializer does for assets.</summary>
    internal static class JsonMapper
    {
        internal static void Fill(object target, JsonElement json)
        {
            for (var t = target.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && json.TryGetProperty(f.Name, out var v))
                        f.SetValue(target, Convert(v, f.FieldType));
        }

        static object Convert(JsonElement v, Type t)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetInt32() != 0 : v.GetBoolean();
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t);
            if (t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(TextAsset)) return Resources.Load(v.GetString(), t);
            if (t.IsArray)
            {
                var items = v.EnumerateArray().Select(x => Convert(x, t.GetElementType())).ToArray();
                var a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) l.Add(Convert(x, t.GetGenericArguments()[0]));
                return l;
            }
            var o = RuntimeHelpers.GetUninitializedObject(t);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && v.TryGetProperty(f.Name, out var fv)) f.SetValue(o, Convert(fv, f.FieldType));
            return o;
        }
    }

    public enum ThreadPriority { Low, BelowNormal, Normal, High }

    /// <summary>An HTTP request started at once; it is done when the answer has come (reading it waits for it).</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] body = Array.Empty<byte>();
        string err;
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) req.Content = new ByteArrayContent(postData);
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { if (req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                else req.Headers.TryAddWithoutValidation(h.Key, h.Value ?? "");
            }
            if (req.Content != null && req.Content.Headers.ContentType == null) req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            task = Send(req);
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using var res = await client.SendAsync(req).ConfigureAwait(false);
                body = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!res.IsSuccessStatusCode) err = (int)res.StatusCode + " " + res.ReasonPhrase;
            }
            catch (TaskCanceledException) { err = "Request timed out"; }
            catch (Exception e) { err = e.InnerException?.Message ?? e.Message; }
        }

        /// <summary>
        /// Blocks for up to 35 seconds waiting for the request, unlike Unity, where isDone returns
        /// at once; error and text read it first, so they block too.
        /// </summary>
        public bool isDone { get { try { task.Wait(TimeSpan.FromSeconds(35)); } catch { } return task.IsCompleted; } }
        public override bool keepWaiting => !isDone;
        /// <summary>
        /// Only 0 or 1 here, unlike Unity, which reports partial progress while the download runs.
        /// </summary>
        public float progress => isDone ? 1 : 0;
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        public string error { get { _ = isDone; return err; } }
        public string text { get { _ = isDone; return Encoding.UTF8.GetString(body); } }
        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose aborts a request that is still running.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}
