// Stand-in for the Unity engine: the frame loop, lifecycle messages, coroutines, Destroy and Instantiate, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        internal int frame;
        internal double until;
    }

    public static class Time
    {
        internal static double now, fixedNow;
        internal static float delta;
        internal static bool inFixed;

        public static float deltaTime => inFixed ? fixedDeltaTime : delta;
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Always 0.02 and read-only in this stub, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            now = fixedNow = 0;
            delta = unscaledDeltaTime = 0;
            inFixed = false;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<(Type, string), (MethodInfo, int)> methods = new Dictionary<(Type, string), (MethodInfo, int)>();

        /// <summary>The scene's root objects, in order.</summary>
        public static GameObject[] Roots => roots.ToArray();
        /// <summary>Exceptions thrown by game code inside messages and coroutines (logged, as Unity does).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>One frame: fixed steps (FixedUpdate, physics), Start, Update, coroutines, tweens, LateUpdate, destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.delta = FrameTime * Time.timeScale;
            Time.now += Time.delta;
            Input.NextFrame();
            RunStarts();
            Time.inFixed = true;
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Guard(() => Physics.Simulate(Time.fixedDeltaTime));
            }
            Time.inFixed = false;
            RunStarts();
            Broadcast("Update");
            RunCoroutines();
            Guard(() => DG.Tweening.DOTween.Step(Time.deltaTime, Time.unscaledDeltaTime));
            Broadcast("LateUpdate");
            ProcessDestroys();
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // As in Unity, an exception never leaves the frame loop: it is logged.
        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Runs frames until the given unscaled time has passed.</summary>
        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>Destroys every object and resets Time, Input, PlayerPrefs and tweens.</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); pending.Clear(); Exceptions.Clear();
            Time.Reset();
            Input.Clear();
            PlayerPrefs.ResetInMemory();
            DG.Tweening.DOTween.KillAll();
        }

        /// <summary>Destroys at once every root object not marked DontDestroyOnLoad; as Unity does, the whole
        /// scene is disabled first (every OnDisable), so no OnDisable meets an object already destroyed.</summary>
        public static void ClearScene()
        {
            var gone = roots.FindAll(r => !r.keep);
            foreach (var r in gone) r.SetActive(false);
            foreach (var r in gone) DestroyNow(r);
        }

        // ---- messages ----

        internal static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m.Item1 == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition)
                        {
                            m = (mi, mi.GetParameters().Length);
                            break;
                        }
                methods[key] = m;
            }
            if (m.Item1 == null) return null;
            try { return m.Item1.Invoke(mb, m.Item2 == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        static void Broadcast(string name)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (b.started && !b.destroyed && b.enabledFlag && b.go.activeInHierarchy) Call(b, name);
            }
        }

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.started || b.destroyed || !b.awoken || !b.enabledFlag || !b.go.activeInHierarchy) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator e) StartCo(b, e, null);
            }
        }

        internal static Component NewComponent(Type type, GameObject go)
        {
            GameObject.building = go;
            var c = (Component)Activator.CreateInstance(type, true);
            GameObject.building = null;
            c.go = go;
            go.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabledFlag && !mb.enableCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now && !was) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        // Awake then OnEnable, component by component, parents before children.
        static void Activate(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb) Wake(mb);
            }
            foreach (var t in go.tr.children.ToArray())
                if (t.go.selfActive && go.activeInHierarchy) Activate(t.go);
        }

        // OnDisable; the object's coroutines stop (not when only the behaviour is disabled).
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb)
                {
                    StopCo(mb, _ => true);
                    if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                }
            foreach (var t in go.tr.children.ToArray())
                if (t.go.selfActive) Deactivate(t.go);
        }

        // ---- coroutines ----

        internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCo(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines)
                if (!c.done && ReferenceEquals(c.owner, owner) && match(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                return;
            }
            // A frame wait (null, 1) resumes next frame: until 0 has always passed.
            c.until = c.routine.Current is WaitForSeconds w ? (Time.inFixed ? Time.fixedNow : Time.now) + w.seconds : 0;
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.frame != Time.frameCount && Time.now + 1e-5 >= c.until) Advance(c);
        }

        // ---- destroy ----

        internal static void Destroy(Object o, bool now)
        {
            if (o is null || o.destroyed) return;
            if (now) DestroyNow(o); else pending.Add(o);
        }

        static void ProcessDestroys()
        {
            while (pending.Count > 0)
            {
                var list = pending.ToArray();
                pending.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                Kill(go);
                if (go.tr.parent_ is null) roots.Remove(go); else go.tr.parent_.children.Remove(go.tr);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here; Unity refuses it too, but it
                // logs an error.
                if (c is Transform) return;
                KillComponent(c);
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go.comps.ToArray()) KillComponent(c);
            foreach (var t in go.tr.children.ToArray()) Kill(t.go);
            go.destroyed = true;
        }

        static void KillComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCo(mb, _ => true);
                if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- instantiate ----

        internal static Object Clone(Object orig, Transform parent, bool worldStays)
        {
            var src = orig as GameObject ?? (orig as Component)?.go;
            if (src is null)
            {
                // An object outside any GameObject is copied by MemberwiseClone, so the copy
                // shares its lists, arrays and referenced class instances with the original;
                // Unity's Instantiate gives the copy its own copies of the serialized data.
                var copy = orig.CloneMemberwise();
                copy.name = orig.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Component>();
            var clone = Build(src, parent, map, pairs);
            clone.name = src.name + "(Clone)";
            if (parent is null || worldStays) { clone.tr.position = src.tr.position; clone.tr.rotation = src.tr.rotation; }
            foreach (var s in pairs) CopyFields(s, map[s], map);
            if (clone.activeInHierarchy) Activate(clone);
            return (Object)map[orig];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            var go = new GameObject(src.name, src.tr is RectTransform, parent) { layer = src.layer, tag = src.tag, selfActive = src.selfActive };
            map[src] = go;
            map[src.tr] = go.tr;
            go.tr.CopyLocal(src.tr);
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var n = NewComponent(c.GetType(), go);
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                map[c] = n;
                pairs.Add(c);
            }
            foreach (var ch in src.tr.children) Build(ch.go, go.tr, map, pairs);
            return go;
        }

        // Copies the fields declared below the engine's own base classes.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                     && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), map));
        }

        // Objects inside the cloned hierarchy are remapped, lists, arrays and [Serializable] classes copied,
        // anything else (delegates, dictionaries, ...) keeps the new instance's own value.
        static object CopyValue(object v, object keep, Dictionary<object, object> map)
        {
            if (v is null) return null;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Object || v is string) return v;
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is Delegate) return keep;
            var et = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (et != null)
            {
                if (typeof(Delegate).IsAssignableFrom(et)) return keep;
                var list = (IList)v;
                var n = t.IsArray ? Array.CreateInstance(et, list.Count) : (IList)Activator.CreateInstance(t);
                map[v] = n;
                for (int i = 0; i < list.Count; i++)
                {
                    var x = CopyValue(list[i], null, map);
                    if (t.IsArray) n[i] = x; else n.Add(x);
                }
                return n;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("System")) return keep;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
