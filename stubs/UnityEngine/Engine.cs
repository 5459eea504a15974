// Stand-in for the Unity engine's player loop, and the small host API that the headless player
// and the tests drive it with: lifecycle callbacks, the frame loop at 60 frames a second of game
// time, coroutines, Instantiate cloning, end-of-frame Destroy, scenes registered by name, input,
// focus, clicks and taps, and the `show` dumps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Component> PendingAwake = new List<Component>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly List<CoroutineState> Coroutines = new List<CoroutineState>();
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> MethodCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Queue<Touch[]> TouchFrames = new Queue<Touch[]>();
        private static List<Action> _later = new List<Action>();
        private static int _defer;
        private static string _pendingScene;

        /// <summary>Where Debug.Log and the other prints go.</summary>
        public static TextWriter Out = Console.Out;
        public static string ActiveScene { get; private set; }
        public static int FrameCount { get; private set; }
        internal static Touch[] CurrentTouches = new Touch[0];
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> QueuedKeys = new HashSet<KeyCode>();

        public static void Print(string line)
        {
            lock (Out) Out.WriteLine(line);
        }

        // ---- host API -------------------------------------------------------------------------

        public static void RegisterScene(string name, Action builder) => Scenes[name] = builder;

        /// <summary>Host API: forgets every object and all engine state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray()) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            PendingAwake.Clear();
            DestroyQueue.Clear();
            Coroutines.Clear();
            TouchFrames.Clear();
            QueuedKeys.Clear();
            _later.Clear();
            LeanTween.Reset();
            PhotonNetwork.Reset();
            _pendingScene = null;
            _defer = 0;
            ActiveScene = null;
            FrameCount = 0;
            Time.Reset();
            PlayerPrefs.Reload();
        }

        /// <summary>Host API: an asset object (a prefab): never updated, only cloned; its children are assets too.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { isAsset = true };

        /// <summary>Host API: loads a scene now, as the first scene of a start.</summary>
        public static void LoadScene(string name)
        {
            _pendingScene = name;
            SwitchScene();
        }

        internal static void RequestScene(string name) => _pendingScene = name;

        public static void RunSeconds(float seconds)
        {
            var frames = Mathf.CeilToInt(seconds / FrameTime - 0.001f);
            for (var i = 0; i < frames; i++) Frame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (var t = 0f; t < maxSeconds; t += FrameTime)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        public static void QueueTouches(IEnumerable<Touch[]> frames)
        {
            foreach (var f in frames) TouchFrames.Enqueue(f);
        }

        /// <summary>Host API: runs an action at the start of the next frame (answers of outside services).</summary>
        public static void Later(Action action) => _later.Add(action);

        public static void PressKey(KeyCode key) => QueuedKeys.Add(key);

        public static void Focus(bool hasFocus)
        {
            foreach (var mb in Behaviours.ToArray())
                if (IsRunning(mb)) Call(mb, "OnApplicationFocus", hasFocus);
        }

        /// <summary>Host API: a click on a scene object, sent as OnMouseUp.</summary>
        public static bool Click(string name)
        {
            var go = FindByName(name);
            if (go == null || !go.activeInHierarchy) return false;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
                if (IsRunning(mb)) Call(mb, "OnMouseUp");
            return true;
        }

        /// <summary>Host API: a tap on the active, interactable Button of the object NAME.</summary>
        public static string Tap(string name)
        {
            var button = Objects.Where(o => o.name == name && o.activeInHierarchy)
                .Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
            if (button == null) return "no active button " + name;
            if (!button.interactable || !button.enabled) return "button " + name + " is not interactable";
            var events = Find<EventSystems.EventSystem>();
            if (events != null && !events.enabled) return "input is locked";
            button.onClick.Invoke();
            return null;
        }

        public static GameObject FindByName(string name) =>
            Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && !o.isAsset)
            ?? Objects.FirstOrDefault(o => o.name == name && !o.isAsset);

        public static T Find<T>() where T : Object
        {
            foreach (var go in Objects)
            {
                if (go.isAsset || !go.activeInHierarchy) continue;
                if (go is T t) return t;
                var c = go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return null;
        }

        public static IEnumerable<T> FindAll<T>(bool includeInactive = false) =>
            Objects.Where(o => !o.isAsset && (includeInactive || o.activeInHierarchy)).SelectMany(o => o.GetComponents<T>());

        // ---- the frame loop -------------------------------------------------------------------

        public static void Frame()
        {
            FrameCount++;
            Time.Advance(FrameTime);
            CurrentTouches = TouchFrames.Count > 0 ? TouchFrames.Dequeue() : new Touch[0];
            KeysDown.Clear();
            KeysDown.UnionWith(QueuedKeys);
            QueuedKeys.Clear();

            var later = _later;
            _later = new List<Action>();
            foreach (var action in later)
            {
                try { action(); }
                catch (Exception e) { Report(e); }
            }

            var snapshot = Behaviours.ToArray();
            foreach (var mb in snapshot)
            {
                if (!IsRunning(mb) || mb.started) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            foreach (var mb in snapshot)
                if (IsRunning(mb) && mb.started) Call(mb, "Update");
            RunCoroutines();
            LeanTween.Update();
            foreach (var mb in snapshot)
                if (IsRunning(mb) && mb.started) Call(mb, "LateUpdate");
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            if (_pendingScene != null) SwitchScene();
            while (DestroyQueue.Count > 0)
            {
                var items = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var o in items) DestroyNow(o);
            }
            Behaviours.RemoveAll(b => b.destroyed);
        }

        private static void SwitchScene()
        {
            var name = _pendingScene;
            _pendingScene = null;
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad && !go.isAsset) DestroyNow(go);
            if (!Scenes.TryGetValue(name, out var builder))
            {
                Print("[error] scene not registered: " + name);
                return;
            }
            ActiveScene = name;
            Build(builder);
        }

        /// <summary>Runs code that creates objects; Awake and OnEnable come after it, as after a scene load.</summary>
        public static void Build(Action builder)
        {
            _defer++;
            try { builder(); }
            finally { _defer--; }
            FlushPending();
        }

        private static bool IsRunning(MonoBehaviour mb) =>
            !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy && !mb.gameObject.isAsset;

        // ---- lifecycle ------------------------------------------------------------------------

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static void OnComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                c.awoken = true;
                return;
            }
            Behaviours.Add(mb);
            if (_defer > 0) PendingAwake.Add(c);
            else TryAwake(c);
        }

        private static void FlushPending()
        {
            if (_defer > 0) return;
            var items = PendingAwake.ToArray();
            PendingAwake.Clear();
            foreach (var c in items) TryAwake(c);
        }

        private static void TryAwake(Component c)
        {
            if (c.awoken || c.destroyed || c.gameObject.isAsset || !c.gameObject.activeInHierarchy) return;
            c.awoken = true;
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void OnActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                if (nowActive)
                {
                    if (_defer > 0) PendingAwake.Add(c);
                    else if (!c.awoken) TryAwake(c);
                    else if (mb.enabled) Call(c, "OnEnable");
                }
                else if (c.awoken && mb.enabled) Call(c, "OnDisable");
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) OnActivationChanged(child.gameObject, nowActive);
        }

        internal static void OnEnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour) || !b.gameObject.activeInHierarchy || b.gameObject.isAsset) return;
            if (!b.awoken) return;
            Call(b, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void Destroy(Object o)
        {
            if (o is null || o.destroyed || DestroyQueue.Contains(o)) return;
            DestroyQueue.Add(o);
        }

        private static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                var active = go.activeInHierarchy;
                foreach (var c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
            }
            else if (o is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && c.awoken)
            {
                if (active && mb.enabled) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void KeepOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        /// <summary>Calls a lifecycle or message method by name; an exception is printed and the frame goes on.</summary>
        public static void Call(Component target, string method, params object[] args)
        {
            var type = target.GetType();
            if (!MethodCache.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour) && info == null; t = t.BaseType)
                    info = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                MethodCache[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        public static void Report(Exception e) =>
            Print("[exception] " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());

        // ---- coroutines -----------------------------------------------------------------------

        private class CoroutineState
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public object Waiting;
            public float Until;
            public Coroutine Handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var state = new CoroutineState { Owner = owner, Handle = new Coroutine() };
            state.Stack.Push(routine);
            Step(state);
            if (!state.Handle.done) Coroutines.Add(state);
            return state.Handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => Coroutines.RemoveAll(c => c.Owner == (object)owner);

        private static void Step(CoroutineState state)
        {
            while (state.Stack.Count > 0)
            {
                var top = state.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); state.Stack.Clear(); break; }
                if (!moved)
                {
                    state.Stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    state.Stack.Push(nested);
                    continue;
                }
                state.Waiting = y;
                if (y is WaitForSeconds w) state.Until = Time.time + w.seconds;
                return;
            }
            state.Handle.done = true;
        }

        private static void RunCoroutines()
        {
            foreach (var state in Coroutines.ToArray())
            {
                if (state.Owner.destroyed || !state.Owner.gameObject.activeInHierarchy)
                {
                    Coroutines.Remove(state);
                    continue;
                }
                // A WaitForEndOfFrame, like null or any other yielded value, falls to the last
                // case and resumes in the next frame's coroutine pass, unlike Unity, which resumes
                // it at the end of the current frame.
                var ready = state.Waiting switch
                {
                    WaitForSeconds _ => Time.time >= state.Until - 1e-4f,
                    WaitUntil u => u.Ready(),
                    Coroutine c => c.done,
                    _ => true
                };
                if (!ready) continue;
                Step(state);
                if (state.Handle.done) Coroutines.Remove(state);
            }
        }

        // ---- Instantiate ----------------------------------------------------------------------

        internal static T Clone<T>(T original, Transform parent, bool place, (Vector3 pos, Quaternion rot)? at) where T : Object
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                // With all set, private fields without [SerializeField] are copied too, unlike
                // Unity, which carries only serialized fields into a cloned ScriptableObject.
                CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = so.name + "(Clone)";
                return (T)(object)copy;
            }
            var srcGo = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            _defer++;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, null, map, pairs);
                root.name = srcGo.name + "(Clone)";
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map, false);
                if (parent != null) root.transform.SetParent(parent, place);
                if (place)
                {
                    root.transform.position = at.Value.pos;
                    root.transform.rotation = at.Value.rot;
                }
            }
            finally { _defer--; }
            FlushPending();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, null, src.transform is RectTransform);
            go.activeSelfFlag = src.activeSelfFlag;
            go.isStatic = src.isStatic;
            go.tag = src.tag;
            go.layer = src.layer;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = go.AddComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all)
        {
            for (var t = dst.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
            {
                var engineType = t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engineType) continue;
                    if (!all && !engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            // Delegates are returned as they are, still bound to the original's targets, whereas
            // Unity does not serialize delegate fields, so its clone keeps the value its own
            // initializer gave.
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (var i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map));
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                // An instance reached twice maps to one copy, so shared references stay shared,
                // unlike Unity's plain serialization, where each field gets its own copy.
                if (map.TryGetValue(v, out var done)) return done;
                var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                // All fields of a [Serializable] class are copied, private ones without
                // [SerializeField] included, unlike Unity's serialization.
                CopyFields(v, copy, map, true);
                return copy;
            }
            // A Dictionary, or a user class without [Serializable], lands here and is shared by
            // reference between original and clone; Unity does not serialize such values, so its
            // clone keeps the value its own initializer gave.
            return v;
        }

        // ---- show -----------------------------------------------------------------------------

        /// <summary>The scene, then every active button, text, field, toggle and slider with its value.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene " + ActiveScene + " frame " + FrameCount + " time " + Time.time.ToString("0.00"));
            foreach (var go in Objects.ToArray())
            {
                if (go.isAsset || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    var line = c switch
                    {
                        Button b => "button " + go.name + (b.interactable ? "" : " (not interactable)"),
                        InputField f => "field " + go.name + " = " + f.text,
                        Toggle t => "toggle " + go.name + " = " + (t.isOn ? "on" : "off"),
                        Slider s => "slider " + go.name + " = " + s.value.ToString("0.##"),
                        Text t => string.IsNullOrEmpty(t.text) ? null : "text " + go.name + " = " + t.text,
                        TMPro.TMP_Text t => string.IsNullOrEmpty(t.text) ? null : "text " + go.name + " = " + t.text,
                        _ => null
                    };
                    if (line != null) sb.AppendLine(line);
                }
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>One object: active, position, rotation and its components' state.</summary>
        public static string Show(string name)
        {
            var go = FindByName(name);
            if (go == null) return "no object " + name;
            var sb = new StringBuilder();
            sb.AppendLine($"{go.name}: {(go.activeInHierarchy ? "active" : "inactive")} position {go.transform.position} rotation {go.transform.eulerAngles} scale {go.transform.localScale}");
            foreach (var c in go.components)
            {
                if (c is Transform) continue;
                var fields = new List<string>();
                for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(c);
                        if (v is string || v is Enum || v != null && v.GetType().IsPrimitive || v is Vector3 || v is Color)
                            fields.Add(f.Name.TrimStart('_') + "=" + v);
                        else if (v is Delegate == false && v is Object o && f.FieldType.IsSubclassOf(typeof(Object)) && t.Namespace == null)
                            fields.Add(f.Name + "=" + (o ? o.name : "null"));
                    }
                sb.AppendLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : "") + " " + string.Join(" ", fields));
            }
            return sb.ToString().TrimEnd();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount => Engine.FrameCount;

        /// <summary>
        /// Each frame advances by the fixed step, and realtimeSinceStartup counts that game-time
        /// step rather than wall-clock time, unlike Unity, where both follow the real duration of
        /// frames.
        /// </summary>
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0;
            timeScale = 1f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        internal bool Ready() => _predicate();
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
