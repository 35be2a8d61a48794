// Stand-in for the Unity engine's player loop (plain: frames of a fixed step, messages by name, coroutines, Instantiate, Destroy, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The runtime the host and the tests drive.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> pendingBuild = new List<Component>();
        static int buildDepth;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static int? pendingScene;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Game time of one frame, in seconds.</summary>
        public static float Step = 1f / 30f;
        /// <summary>Scene builders by build index; the host registers them.</summary>
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        public static int ActiveScene { get; internal set; }
        /// <summary>Exceptions thrown by game code during messages and coroutines (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Where Debug output goes; null silences it.</summary>
        public static TextWriter LogWriter = Console.Error;
        public static bool Building => buildDepth > 0;

        /// <summary>The game closes (its objects hear OnDestroy, as when the player quits) and the next start begins afresh.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToList()) { foreach (var c in g.components.ToList()) if (c.awoken && !c.destroyed) Send(c, "OnDestroy"); MarkDestroyed(g); }
            objects.Clear(); pendingBuild.Clear(); coroutines.Clear(); destroyQueue.Clear();
            buildDepth = 0; pendingScene = null; visible.Clear(); ActiveScene = 0; Exceptions.Clear();
            Time.ResetClock(); Input.Reset(); Physics2D.Reset(); PlayerPrefs.Reload(); Application.ResetState(); Resources.ClearCache();
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-ins reset their own state here.</summary>
        public static event Action ResetHooks;
        /// <summary>Other stand-ins finish here, at the start of a frame, what a device finishes later (a share sheet, an ad).</summary>
        public static event Action FrameHooks;

        public static void BeginBuild() => buildDepth++;
        public static void EndBuild()
        {
            if (buildDepth == 0 || --buildDepth > 0) return;
            var list = pendingBuild.ToList(); pendingBuild.Clear();
            foreach (var c in list) Wake(c);
        }

        /// <summary>Marks a built object and its children as an asset: no messages, not found, cloned by Instantiate.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (var t in Tree(go)) t.isAsset = true;
            return go;
        }

        public static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.isAsset && !g.destroyed).ToList();

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / Step - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            Time.Advance(Step);
            FrameHooks?.Invoke();
            foreach (var mb in Behaviours()) if (mb.enableSent && !mb.started && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
            if (Time.timeScale > 0)
            {
                // FixedUpdate and the physics step run exactly once per frame here, using the
                // frame's deltaTime. Unity runs them zero or more times per frame at
                // Time.fixedDeltaTime.
                foreach (var mb in Behaviours()) if (mb.enableSent && mb.started && !mb.destroyed) Send(mb, "FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
            }
            foreach (var mb in Behaviours()) if (mb.enableSent && mb.started && !mb.destroyed) Send(mb, "Update");
            ResumeCoroutines(false);
            foreach (var mb in Behaviours()) if (mb.enableSent && mb.started && !mb.destroyed) Send(mb, "LateUpdate");
            UpdateVisibility();
            ResumeCoroutines(true);
            EndOfFrame();
            Input.EndFrame();
        }

        /// <summary>Sends a message to every active scene MonoBehaviour (focus, pause, quit).</summary>
        public static void SendToAll(string message, object arg = null)
        {
            foreach (var mb in Behaviours()) if (mb.gameObject.activeInHierarchy && !mb.destroyed) Send(mb, message, arg == null ? Array.Empty<object>() : new[] { arg });
        }

        /// <summary>Loads a scene at once: destroys the objects not kept across loads and runs the builder.</summary>
        public static void LoadScene(int index)
        {
            foreach (var g in SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad)) DestroyNow(g);
            destroyQueue.RemoveAll(d => !d.obj);
            ActiveScene = index;
            Time.LevelLoaded();
            if (Scenes.TryGetValue(index, out var build)) { BeginBuild(); try { build(); } finally { EndBuild(); } }
            else Debug.LogError("Scene " + index + " is not registered");
        }
        internal static void QueueSceneLoad(int index) => pendingScene = index;

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects) if (!g.isAsset && !g.destroyed) foreach (var c in g.components) if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToList()) foreach (var d in Tree(c.gameObject)) yield return d;
        }

        // ---- visibility: a renderer is seen when its box (position and scale) overlaps the main camera's view ----
        static HashSet<Renderer> visible = new HashSet<Renderer>();
        static void UpdateVisibility()
        {
            var cam = Camera.main;
            var now = new HashSet<Renderer>();
            if (cam != null)
            {
                var c = cam.transform.position;
                // Visibility is a box test against one orthographic view, of half-height
                // orthographicSize and half-width orthographicSize times aspect, widened by half
                // the object's scale. For example, with size 5, aspect 1.5 and scale 2, an object
                // 8.4 from the camera in x is seen, since 8.4 <= 7.5 + 1. Unity instead tests each
                // renderer's bounds against every camera.
                float h = cam.orthographicSize, w = h * cam.aspect;
                foreach (var g in SceneObjects())
                {
                    if (!g.activeInHierarchy) continue;
                    var r = g.GetComponent<Renderer>();
                    if (r == null || !r.enabled || g.components.Any(x => x is MonoBehaviour m && m.enableSent && !m.started)) continue;
                    var p = g.transform.position; var s = g.transform.lossyScale;
                    if (Math.Abs(p.x - c.x) <= w + Math.Abs(s.x) / 2 && Math.Abs(p.y - c.y) <= h + Math.Abs(s.y) / 2) now.Add(r);
                }
            }
            foreach (var r in now) if (!visible.Contains(r)) SendToObject(r.gameObject, "OnBecameVisible");
            foreach (var r in visible) if (!now.Contains(r) && r) SendToObject(r.gameObject, "OnBecameInvisible");
            visible = now;
        }
        static void SendToObject(GameObject g, string message) { foreach (var mb in g.components.OfType<MonoBehaviour>().ToList()) if (mb && g.activeInHierarchy) Send(mb, message); }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static object Send(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            var a = ps.Length == 0 ? null : new[] { args != null && args.Length > 0 ? args[0] : ps[0].HasDefaultValue ? ps[0].DefaultValue : null };
            try
            {
                var r = m.Invoke(c, a);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
                return r;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        internal static void Added(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (Building) pendingBuild.Add(c);
            else Wake(c);
        }

        static void Wake(Component c)
        {
            var g = c.gameObject;
            if (c.destroyed || g.isAsset || !g.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !b.enableSent && !b.destroyed && g.activeInHierarchy) { b.enableSent = true; Send(b, "OnEnable"); }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.isAsset || Building || was == go.activeInHierarchy) return;
            if (!was) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToList()) Wake(c);
            foreach (var ch in g.transform.children.ToList()) if (ch.gameObject.activeSelf) Activate(ch.gameObject);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToList())
            {
                if (c is Behaviour b && b.enableSent) { b.enableSent = false; Send(b, "OnDisable"); }
                if (c is MonoBehaviour mb) StopCoroutine(mb, (object)null);
            }
            foreach (var ch in g.transform.children.ToList()) if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            var g = b.gameObject;
            if (g == null || g.isAsset || Building || b.destroyed || !g.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.enableSent) { b.enableSent = false; Send(b, "OnDisable"); }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var tree = Tree(g).ToList();
                if (g.activeInHierarchy && !g.isAsset) Deactivate(g);
                if (!g.isAsset) foreach (var x in tree) foreach (var c in x.components.ToList()) if (c.awoken) Send(c, "OnDestroy");
                g.transform._parent?.children.Remove(g.transform);
                g.transform._parent = null;
                foreach (var x in tree) MarkDestroyed(x);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.enableSent) { b.enableSent = false; Send(b, "OnDisable"); }
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(o is Component)) o.destroyed = true;
        }

        static void MarkDestroyed(GameObject g)
        {
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
            objects.Remove(g);
        }

        static void EndOfFrame()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time + 1e-4f).ToList();
            destroyQueue.RemoveAll(d => due.Contains(d));
            foreach (var d in due) if (d.obj) DestroyNow(d.obj);
            if (pendingScene is int s) { pendingScene = null; LoadScene(s); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator e, string methodName = null)
        {
            if (e == null) return null;
            if (!mb || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = e, methodName = methodName };
            co.stack.Push(e);
            coroutines.Add(co);
            StepCoroutine(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour mb, object which)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)mb && (which == null || co == which || co.root == which || (which is string s && co.methodName == s))) co.done = true;
        }

        static void StepCoroutine(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator n && !(y is CustomYieldInstruction)) { co.stack.Push(n); continue; }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var w = co.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= co.yieldFrame) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time + 1e-4f >= co.waitUntil;
                case Coroutine c: return c.done;
                case CustomYieldInstruction c: return !c.keepWaiting;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && !co.owner) co.done = true;
                if (!co.done && Ready(co, endOfFrame)) StepCoroutine(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var created = new List<Component>();
            var root = CloneTree(srcGo, map, created);
            foreach (var c in created) CopyFields(c, (Component)map[c], map);
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform;
            if (parent != null)
            {
                if (place is { } p) { rt.SetParent(parent, false); rt.position = p.pos; rt.rotation = p.rot; }
                else rt.SetParent(parent, worldPositionStays);
            }
            else if (place is { } p) { rt.lp = p.pos; rt.lr = p.rot; }
            if (Building) pendingBuild.AddRange(created.Select(c => (Component)map[c]));
            else Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<object, object> map, List<Component> created)
        {
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer };
            g.SetActiveRaw(s.activeSelf);
            if (s.transform is RectTransform) g.AddComponent<RectTransform>();
            map[s] = g;
            map[s.transform] = g.transform;
            var t = g.transform; var st = s.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            if (st is RectTransform sr) CopyFields(sr, t, map);
            foreach (var c in s.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = g;
                g.components.Add(nc);
                map[c] = nc;
                created.Add(c);
            }
            foreach (var ch in st.children.ToList())
            {
                var cg = CloneTree(ch.gameObject, map, created);
                cg.transform._parent = t;
                t.children.Add(cg.transform);
            }
            return g;
        }

        static readonly HashSet<Type> stopTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(object) };
        static bool IsEngineType(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

        // Engine types keep all their state; the game's scripts keep what the engine serializes (public or [SerializeField] fields).
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            bool all = IsEngineType(src.GetType());
            for (var t = src.GetType(); t != null && !stopTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (all ? f.IsNotSerialized : !Serialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, all));
                }
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t) || IsEngineType(t)) return true;
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool all)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var m)) return m;
            switch (v)
            {
                case Object _: return v;
                case Delegate d:
                    {
                        Delegate r = null;
                        foreach (var x in d.GetInvocationList())
                        {
                            var target = x.Target;
                            if (target != null && !map.ContainsKey(target) && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                            {
                                // A lambda's captured variables: a copy pointing at the clone's parts.
                                var cl = RuntimeHelpers.GetUninitializedObject(target.GetType());
                                foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                                    f.SetValue(cl, f.GetValue(target) is Object o && map.TryGetValue(o, out var mo) ? mo : f.GetValue(target));
                                map[target] = cl;
                            }
                            r = Delegate.Combine(r, target != null && map.TryGetValue(target, out var nt) ? Delegate.CreateDelegate(d.GetType(), nt, x.Method) : x);
                        }
                        return r;
                    }
                case Array a:
                    {
                        var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        map[v] = na;
                        for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, all), i);
                        return na;
                    }
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType());
                        map[v] = nl;
                        foreach (var x in l) nl.Add(CopyValue(x, map, all));
                        return nl;
                    }
            }
            var type = v.GetType();
            if (!IsEngineType(type) && !type.IsDefined(typeof(SerializableAttribute), false)) return v;
            if (type.Namespace != null && type.Namespace.StartsWith("System")) return v;
            var n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            map[v] = n;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized) f.SetValue(n, CopyValue(f.GetValue(v), map, all));
            return n;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitUntil;
        internal int yieldFrame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime => Engine.Step * timeScale;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        static float levelStart;
        internal static void Advance(float step) { frameCount++; unscaledTime += step; time += step * timeScale; }
        internal static void LevelLoaded() => levelStart = time;
        internal static void ResetClock() { time = unscaledTime = levelStart = 0; frameCount = 0; timeScale = 1; }
    }

    public static class Debug
    {
        /// <summary>A release build (false) unless a test sets it.</summary>
        public static bool isDebugBuild { get; set; }
        static void Write(string kind, object message) => Engine.LogWriter?.WriteLine(kind + message);
        public static void Log(object message) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        /// <summary>
        /// Besides being logged, each exception is recorded in Engine.Exceptions; Unity's Debug
        /// keeps no such list.
        /// </summary>
        public static void LogException(Exception exception) { Engine.Exceptions.Add(exception); Write("Exception: ", exception); }
    }
}
