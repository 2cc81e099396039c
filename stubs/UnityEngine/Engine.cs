// Stand-in for the Unity engine's player loop, written for this project: scenes built by registered
// builders, lifecycle messages, coroutines, Instantiate and Destroy, and a text screen with pointer input
// (look, click, type, drag) that the player and the tests drive. Not part of Unity's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready;
        internal bool done;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is a fixed 0.9 until the scene is built, then 1. Unity's progress rises from 0
        /// toward 0.9 while the scene loads.
        /// </summary>
        public float progress => isDone ? 1 : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Engine
    {
        public const float FrameTime = 0.05f;
        public static TextWriter Out = Console.Out;
        public static readonly List<string> Errors = new List<string>();

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int frameCount, assetDepth, suspended, loadedAtFrame;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<GameObject> toDestroy = new List<GameObject>();
        private static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        internal static readonly Dictionary<string, object> loaded = new Dictionary<string, object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static void Print(string line) => Out.WriteLine(line);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void RegisterPrefab(string path, Func<GameObject> build) => prefabBuilders[path] = build;

        /// <summary>Builds an asset hierarchy: never active itself, only its instances are.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            assetDepth++;
            try
            {
                return build();
            }
            finally
            {
                assetDepth--;
            }
        }

        public static void Start(string scene)
        {
            LoadScene(scene);
            EndOfFrame();
            Frame();
        }

        /// <summary>Destroys every object, kept ones too, and forgets loaded assets, so a test starts from nothing.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray())
                MarkDestroyed(root);
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            loads.Clear();
            loaded.Clear();
            Errors.Clear();
            frameCount = suspended = assetDepth = loadedAtFrame = 0;
            PlayerPrefs.Reload();
        }

        public static void Frame()
        {
            frameCount++;
            foreach (var b in behaviours.ToArray())
                if (!b.started && b.enabledSent && !b.destroyed)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                        StartCoroutine(b, routine, null);
                }
            // Each frame sends only Start and Update in this stub. Unity also sends FixedUpdate
            // and LateUpdate, so scripts here never receive those.
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enabledSent && !b.destroyed)
                    Send(b, "Update");
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.ready())
                    Step(c);
            coroutines.RemoveAll(c => c.done);
            EndOfFrame();
        }

        public static void Wait(float seconds)
        {
            for (var frames = Math.Round(seconds / FrameTime); frames > 0; frames--)
                Frame();
        }

        /// <summary>Sends OnApplicationQuit to every live script, then writes PlayerPrefs.</summary>
        public static void Quit()
        {
            // No OnDisable or OnDestroy follows OnApplicationQuit in this stub. Unity sends both
            // as it tears the objects down on quit.
            foreach (var b in behaviours.ToArray())
                if (b.enabledSent && !b.destroyed)
                    Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        internal static object Send(MonoBehaviour target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            return method == null ? null : Call(() => method.Invoke(target, args));
        }

        internal static object Call(Func<object> action)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Errors.Add(e.ToString());
                var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                Print($"[error] {e.GetType().Name}: {e.Message} {at}");
                return null;
            }
        }

        /// <summary>A message method of any visibility, on the type or the nearest base class that has one.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            if (methods.TryGetValue((type, name, parameterCount), out var found))
                return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            return methods[(type, name, parameterCount)] = found;
        }

        /// <summary>Sends Awake, OnEnable and OnDisable to match the object's state now; a no-op while a scene is built.</summary>
        internal static void Sync(GameObject go)
        {
            if (suspended > 0 || go.destroyed)
                return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.OfType<Behaviour>().ToArray())
            {
                if (c.destroyed)
                    continue;
                if (active && !c.awoken)
                {
                    c.awoken = true;
                    if (c is MonoBehaviour awake)
                        Send(awake, "Awake");
                }
                bool on = active && c.enabled && go.activeInHierarchy;
                if (on == c.enabledSent)
                    continue;
                c.enabledSent = on;
                if (c is MonoBehaviour mb)
                {
                    // Coroutines stop here whenever the script stops counting as enabled,
                    // including when only its enabled flag is turned off. Unity stops them when
                    // the object is deactivated or destroyed, but leaves them running when the
                    // script alone is disabled.
                    if (!on)
                        StopCoroutines(mb, null);
                    Send(mb, on ? "OnEnable" : "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToArray())
                Sync(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Print($"[error] Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, name = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (var c in coroutines)
                if (c.owner == owner && (name == null || c.name == name))
                    c.done = true;
        }

        /// <summary>Runs a coroutine to its next wait; a nested enumerator (a CustomYieldInstruction too) runs in place.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                var moved = Call(() => top.MoveNext());
                if (moved == null)
                {
                    c.done = true;
                    return;
                }
                if (!(bool)moved)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                int frame = frameCount + 1;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds - FrameTime / 2;
                        c.ready = () => Time.time >= until;
                        return;
                    case AsyncOperation operation:
                        c.ready = () => operation.isDone;
                        return;
                    case Coroutine other:
                        c.ready = () => other.done;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    default:
                        c.ready = () => frameCount >= frame;
                        return;
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            // Destroying a component in this stub destroys its whole GameObject. Unity removes
            // only that component and leaves the object and its other components in place.
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null && !go.destroyed)
                toDestroy.Add(go);
        }

        internal static AsyncOperation LoadScene(string name)
        {
            var operation = new AsyncOperation { sceneName = name };
            loads.Add(operation);
            return operation;
        }

        private static void EndOfFrame()
        {
            foreach (var go in toDestroy.ToArray())
                DestroyNow(go);
            toDestroy.Clear();
            var load = loads.FirstOrDefault(l => l.allowSceneActivation);
            if (load == null)
                return;
            loads.Remove(load);
            Print("[scene] " + load.sceneName);
            foreach (var root in roots.Where(r => !r.keep).ToArray())
                DestroyNow(root);
            suspended++;
            try
            {
                // A scene name that was never registered throws here, after the load has already
                // left the queue. Unity instead logs an error that the scene couldn't be loaded
                // and stays in the current scene.
                scenes[load.sceneName]();
            }
            finally
            {
                suspended--;
            }
            load.isDone = true;
            loadedAtFrame = frameCount;
            foreach (var root in roots.ToArray())
                Sync(root);
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
                return;
            go.active = false;
            Sync(go);
            go.transform.SetParent(null);
            roots.Remove(go);
            // A destroyed object's scripts get OnDisable through Sync but never an OnDestroy
            // message in this stub. Unity sends OnDestroy to each script of a destroyed object
            // that had been active.
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    behaviours.Remove(mb);
                    StopCoroutines(mb, null);
                }
            }
            foreach (var child in go.transform.children)
                MarkDestroyed(child.gameObject);
        }

        /// <summary>
        /// Copies the hierarchy with each component's engine state and each script's serialized fields; references to
        /// objects inside the copy point at their copies. Runtime listeners are not copied.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>();
            suspended++;
            GameObject copy;
            try
            {
                copy = CloneObject(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c)
                    {
                        ((Component)pair.Value).CopyFrom(c);
                        if (c is MonoBehaviour)
                            CopyFields(c, pair.Value, map);
                    }
                copy.transform.SetParent(parent);
            }
            finally
            {
                suspended--;
            }
            Sync(copy);
            return (T)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
                map[c] = copy.AddComponent(c.GetType());
            foreach (var child in source.transform.children)
                CloneObject(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (var t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        /// <summary>
        /// Only [Serializable] classes declared outside any namespace are copied, and custom
        /// [Serializable] structs are never copied. Unity serializes both kinds in any namespace.
        /// Also, a null field of such a class stays null in CopyValue, where Unity gives the copy
        /// an empty instance.
        /// </summary>
        private static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Namespace == "UnityEngine" && t.IsValueType || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && Serializable(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            || t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace == null;

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var copy) ? copy : obj;
                case IList list when !(value is string):
                    var type = value.GetType();
                    var result = type.IsArray ? Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < list.Count; i++)
                        if (type.IsArray)
                            result[i] = CopyValue(list[i], map);
                        else
                            result.Add(CopyValue(list[i], map));
                    return result;
                default:
                    if (value.GetType().IsValueType || value is string)
                        return value;
                    var item = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, item, map);
                    return item;
            }
        }

        // ---- the text screen and pointer input ----

        public static GameObject Find(string path)
        {
            IEnumerable<GameObject> level = roots;
            GameObject current = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                var hash = part.LastIndexOf('#');
                int index = 1;
                var name = hash > 0 && int.TryParse(part.Substring(hash + 1), out index) ? part.Substring(0, hash) : part;
                index = Math.Max(index, 1);
                current = level.Where(g => g.active && !g.destroyed && g.name == name).ElementAtOrDefault(index - 1);
                if (current == null)
                    return null;
                level = current.transform.children.Select(c => c.gameObject);
            }
            return current;
        }

        /// <summary>One line per active object that carries a Text, Button, Toggle, InputField or an Image with a sprite.</summary>
        public static string Look(string path = null)
        {
            var text = new StringBuilder();
            if (path == null)
                foreach (var (go, name) in Named(roots))
                    Describe(go, name, text);
            else if (Find(path) is GameObject found)
                Describe(found, path.Trim('/'), text);
            else
                text.AppendLine("no object at " + path);
            return text.ToString();
        }

        private static IEnumerable<(GameObject, string)> Named(IEnumerable<GameObject> objects)
        {
            var active = objects.Where(g => g.active && !g.destroyed).ToList();
            foreach (var go in active)
            {
                var same = active.Where(g => g.name == go.name).ToList();
                yield return (go, same.Count > 1 ? $"{go.name}#{same.IndexOf(go) + 1}" : go.name);
            }
        }

        private static void Describe(GameObject go, string path, StringBuilder text)
        {
            var marks = new List<string>();
            string content = null;
            foreach (var c in go.components.OfType<Behaviour>().Where(c => c.enabled && !c.destroyed))
                switch (c)
                {
                    case Button b:
                        marks.Add(b.interactable ? "[button]" : "[button] [disabled]");
                        break;
                    case Toggle t:
                        marks.Add(t.isOn ? "[toggle on]" : "[toggle off]");
                        break;
                    case InputField f:
                        marks.Add("[input]");
                        content = f.text;
                        break;
                    case Image i when i.sprite != null:
                        marks.Add($"[sprite {i.sprite.name}]");
                        break;
                    case Text t:
                        content = t.text;
                        break;
                }
            if (marks.Count > 0 || content != null)
                text.AppendLine(path + (marks.Count > 0 ? " " + string.Join(" ", marks) : "")
                    + (content != null ? " \"" + content.Replace("\n", "\\n") + "\"" : ""));
            foreach (var (child, name) in Named(go.transform.children.Select(t => t.gameObject)))
                Describe(child, path + "/" + name, text);
        }

        /// <summary>The frame after a command; when it loaded a scene, that scene's first frame too, so its Start has run.</summary>
        private static void Settle()
        {
            Frame();
            if (loadedAtFrame == frameCount)
                Frame();
        }

        private static GameObject Target(string path)
        {
            var go = Find(path);
            if (go == null)
                Print("no object at " + path);
            return go;
        }

        /// <summary>The first object from go upward with an enabled handler of type T, as the event system picks it.</summary>
        private static T[] Handlers<T>(GameObject go) where T : class
        {
            for (var t = go?.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.components.Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToArray();
                if (handlers.Length > 0)
                    return handlers;
            }
            return new T[0];
        }

        /// <summary>Sends one pointer event to each handler; an exception is logged as Unity's event system does.</summary>
        private static void Each<T>(T[] handlers, Action<T> send)
        {
            foreach (var h in handlers)
                Call(() => { send(h); return null; });
        }

        private static PointerEventData Pointer(GameObject go) =>
            new PointerEventData { position = go.transform.position, pointerId = -1 };

        public static void Click(string path)
        {
            var go = Target(path);
            if (go == null)
                return;
            var handlers = Handlers<IPointerClickHandler>(go);
            if (handlers.Length == 0)
                Print("nothing to click at " + path);
            var pointer = Pointer(go);
            Each(handlers, h => h.OnPointerClick(pointer));
            Settle();
        }

        public static void Type(string path, string text)
        {
            var field = Target(path)?.GetComponent<InputField>();
            if (field != null)
                field.text = text;
            else
                Print("no input field at " + path);
            Settle();
        }

        /// <summary>Begin, five drag steps, the click that Unity sends on release when the press was on the dragged object, end.</summary>
        public static void Drag(string path, float dx, float dy)
        {
            var go = Target(path);
            if (go == null)
                return;
            var draggers = Handlers<IDragHandler>(go);
            if (draggers.Length == 0)
                Print("nothing to drag at " + path);
            var dragged = (draggers.FirstOrDefault() as Component)?.gameObject;
            var pointer = Pointer(go);
            var start = pointer.position;
            pointer.dragging = true;
            Each(Handlers<IBeginDragHandler>(dragged), h => h.OnBeginDrag(pointer));
            for (int i = 1; i <= 5; i++)
            {
                pointer.position = start + new Vector2(dx, dy) * (i / 5f);
                Each(draggers, h => h.OnDrag(pointer));
            }
            var clicked = Handlers<IPointerClickHandler>(go);
            if (clicked.Length > 0 && (clicked[0] as Component).gameObject == dragged)
                Each(clicked, h => h.OnPointerClick(pointer));
            Each(Handlers<IEndDragHandler>(dragged), h => h.OnEndDrag(pointer));
            pointer.dragging = false;
            Settle();
        }
    }
}
