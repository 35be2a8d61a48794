// The player's typed commands, one a line; each returns what it printed. After a command that acts, a few frames run
// (0.1 s) so the UI settles; `wait` runs the frames it asks for and `show` runs none.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static class Commands
    {
        public static string Run(string line)
        {
            var o = new StringWriter();
            var parts = (line ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            var inv = CultureInfo.InvariantCulture;
            try
            {
                switch (parts[0])
                {
                    case "call": Call(rest, o); break;
                    case "click": Click(rest, o); break;
                    case "type":
                        {
                            var a = rest.Split(' ', 2);
                            var field = Active(a[0]).Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f != null);
                            if (field == null) o.WriteLine("no active input field " + a[0]);
                            else if (!field.IsInteractable()) o.WriteLine(a[0] + " is not interactable");
                            else { field.text = a.Length > 1 ? a[1] : ""; field.onEndEdit.Invoke(field.text); }
                            break;
                        }
                    case "touch":
                        {
                            var a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            Input.SetPointer(true, new Vector3(float.Parse(a[0], inv), float.Parse(a[1], inv), 0));
                            break;
                        }
                    case "release": Input.SetPointer(false, Input.mousePosition); break;
                    case "key": Input.PressKey(Enum.Parse<KeyCode>(rest, true)); break;
                    case "wait": Engine.Run(float.Parse(rest, inv)); return o.ToString();
                    case "focus":
                        {
                            bool focused = bool.Parse(rest);
                            if (focused) Engine.SendToAll("OnApplicationPause", false);
                            Engine.SendToAll("OnApplicationFocus", focused);
                            if (!focused) Engine.SendToAll("OnApplicationPause", true);
                            break;
                        }
                    case "show": Show(o); return o.ToString();
                    case "quit": Engine.SendToAll("OnApplicationQuit"); return o.ToString();
                    // The device: the scheduled local notifications due within the given seconds (all when none given) arrive now;
                    // `launch`: the player opened the game from the last of them (typed first after the start).
                    case "notify": case "launch":
                        o.WriteLine(VoxelBusters.NativePlugins.NotificationService.DeliverScheduled(parts[0] == "launch", rest.Length > 0 ? DateTime.Now.AddSeconds(double.Parse(rest, inv)) : null) + " notification(s) arrived");
                        break;
                    default: o.WriteLine("unknown command " + parts[0]); return o.ToString();
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                o.WriteLine("cannot read '" + line + "': " + e.Message);
                return o.ToString();
            }
            Engine.Run(0.1f);
            return o.ToString();
        }

        static GameObject[] Active(string name) => Engine.SceneObjects().Where(g => g.name == name && g.activeInHierarchy).ToArray();

        /// <summary>A tap on the named object (or, failing that, on the one labelled with that text): its button's or
        /// toggle's own listeners, or whatever else takes the tap.</summary>
        static void Click(string name, TextWriter o)
        {
            bool Tappable(GameObject g) => g.GetComponents<Component>().Any(c => c is IPointerClickHandler);
            var target = Active(name).FirstOrDefault(Tappable) ?? Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && Tappable(g)
                && g.GetComponentsInChildren<Text>().Any(t => string.Equals(t.text, name, StringComparison.OrdinalIgnoreCase)));
            if (target == null) { o.WriteLine("no active button " + name); return; }
            var selectable = target.GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable()) { o.WriteLine(name + " is not interactable"); return; }
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        /// <summary>What a button wired in the inspector does: the method on the scene's object of that game type (an active
        /// one first; a plain class's static instance), arguments read as the parameters' types; an object argument is
        /// named by its game object.</summary>
        static void Call(string text, TextWriter o)
        {
            var a = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int dot = a.Length > 0 ? a[0].LastIndexOf('.') : -1;
            if (dot < 0) { o.WriteLine("call Type.Method [args]"); return; }
            string typeName = a[0].Substring(0, dot), methodName = a[0].Substring(dot + 1);
            var args = a.Skip(1).ToArray();
            // The game's own classes only: the stand-ins (billing, the engine's switches) are not wired in the scene.
            var game = typeof(UIController).Assembly;
            var type = game.GetType(typeName) ?? Types(game).FirstOrDefault(t => t.Name == typeName);
            if (type == null) { o.WriteLine("no type " + typeName); return; }
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var method = type.GetMethods(flags).Where(m => m.Name == methodName)
                .FirstOrDefault(m => args.Length >= m.GetParameters().Count(p => !p.IsOptional) && (args.Length <= m.GetParameters().Length || m.GetParameters().LastOrDefault()?.ParameterType == typeof(string)));
            if (method == null) { o.WriteLine("no method " + methodName + " with " + args.Length + " argument(s) on " + typeName); return; }
            object target = null;
            if (!method.IsStatic)
            {
                // A plain class (not a component) is reached through its static instance.
                target = typeof(UnityEngine.Object).IsAssignableFrom(type)
                    ? UnityEngine.Object.FindObjectOfType(type) ?? Engine.SceneObjects().SelectMany(g => g.GetComponents(type)).FirstOrDefault()
                    : type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.Name.Equals("instance", StringComparison.OrdinalIgnoreCase))
                        .Select(m => m is FieldInfo f ? f.GetValue(null) : m is PropertyInfo p ? p.GetValue(null) : null).FirstOrDefault(v => v != null);
                if (target == null) { o.WriteLine("no " + typeName + " in the scene"); return; }
            }
            var ps = method.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                values[i] = i >= args.Length ? ps[i].DefaultValue
                    : Value(i == ps.Length - 1 && ps[i].ParameterType == typeof(string) ? string.Join(" ", args.Skip(i)) : args[i], ps[i].ParameterType);
            object result;
            try { result = method.Invoke(target, values); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); o.WriteLine(typeName + "." + methodName + " threw " + e.InnerException.GetType().Name + ": " + e.InnerException.Message); return; }
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            else if (method.ReturnType != typeof(void)) o.WriteLine(Format(result));
        }

        /// <summary>Not faded out: no canvas group above it is fully transparent.</summary>
        static bool Seen(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && g.alpha <= 0) return false;
            return true;
        }

        static Type[] Types(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }

        static object Value(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var g = Engine.SceneObjects().Where(x => x.name == s).OrderBy(x => x.activeInHierarchy ? 0 : 1)
                    .FirstOrDefault(x => t == typeof(GameObject) || x.GetComponent(t) != null);
                if (g == null) throw new ArgumentException("no object " + s + " with " + t.Name);
                return t == typeof(GameObject) ? g : (object)g.GetComponent(t);
            }
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static string Format(object v) => v is UnityEngine.Object u && !u ? "null" : v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "null";

        /// <summary>Every shown screen and top-level panel of the canvases (the menu's first), with the texts it shows
        /// (not faded out), its input fields and its buttons (a button that does not take taps is marked off).</summary>
        static void Show(TextWriter o)
        {
            foreach (var root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.transform is RectTransform && g.activeInHierarchy).OrderBy(g => g.GetComponent<UIController>() == null))
                foreach (Transform child in root.transform)
                {
                    var g = child.gameObject;
                    if (!g.activeInHierarchy) continue;
                    var screen = g.GetComponent<UIScreen>();
                    var texts = g.GetComponentsInChildren<Text>().Where(x => x.enabled && x.text.Length > 0 && Seen(x)).Select(x => x.name + ": " + x.text.Replace("\n", "\\n")).ToList();
                    var fields = g.GetComponentsInChildren<InputField>().Where(Seen).Select(x => x.name + " = \"" + x.text + "\"").ToList();
                    var buttons = g.GetComponentsInChildren<Selectable>().Where(x => (x is Button || x is Toggle) && Seen(x))
                        .Select(x => x.name + (x is Toggle t ? (t.isOn ? " [x]" : " [ ]") : "") + (x.IsInteractable() ? "" : " (off)")).ToList();
                    if (screen == null && texts.Count + fields.Count + buttons.Count == 0) continue;
                    o.WriteLine((screen != null ? "screen " : "panel ") + g.name + (screen != null && UIController.instance && UIController.instance.currentScreen == screen ? " (current)" : ""));
                    foreach (var x in texts.Concat(fields)) o.WriteLine("  " + x);
                    if (buttons.Count > 0) o.WriteLine("  buttons: " + string.Join(", ", buttons));
                }
        }
    }
}
