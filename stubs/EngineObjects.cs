// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) =>
            a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object CloneMemberwise()
        {
            var c = (Object)MemberwiseClone();
            c.id = ++nextId;
            return c;
        }

        public static void Destroy(Object obj) => EngineLoop.Destroy(obj, false);
        public static void DestroyImmediate(Object obj) => EngineLoop.Destroy(obj, true);
        /// <summary>
        /// For a child object this marks its root, so the whole hierarchy survives ClearScene;
        /// Unity only warns that DontDestroyOnLoad works for root GameObjects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) =>
            (target as GameObject ?? ((Component)target).go).tr.root.go.keep = true;

        public static T Instantiate<T>(T original) where T : Object =>
            (T)EngineLoop.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)EngineLoop.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)EngineLoop.Clone(original, parent, instantiateInWorldSpace);
    }

    public sealed class GameObject : Object
    {
        internal static GameObject building; // the object whose component is being constructed
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool selfActive = true, keep;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, null) { }

        // Links into the hierarchy without any lifecycle call (also used by Instantiate).
        internal GameObject(string name, bool rect, Transform parent)
        {
            this.name = name;
            building = this;
            tr = rect ? new RectTransform() : new Transform();
            building = null;
            tr.go = this;
            comps.Add(tr);
            if (parent is null) EngineLoop.roots.Add(this);
            else { tr.parent_ = parent; parent.children.Add(tr); }
        }

        public GameObject gameObject => this;
        public Transform transform => tr;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tr.parent_ is null || tr.parent_.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            EngineLoop.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tr is RectTransform)) return ToRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return tr;
            var c = EngineLoop.NewComponent(type, this);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.Wake(mb);
            return c;
        }

        RectTransform ToRectTransform()
        {
            building = this;
            var rt = new RectTransform();
            building = null;
            rt.go = this;
            rt.CopyLocal(tr);
            rt.parent_ = tr.parent_;
            if (!(tr.parent_ is null)) tr.parent_.children[tr.parent_.children.IndexOf(tr)] = rt;
            foreach (var c in tr.children) { rt.children.Add(c); c.parent_ = rt; }
            tr.destroyed = true;
            comps[0] = tr = rt;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(tr, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            foreach (var c in t.go.comps) if (c is T x) list.Add(x);
            foreach (var ch in t.children) if (inactive || ch.go.selfActive) Collect(ch, inactive, list);
        }
        /// <summary>
        /// In this stub, this method and GetComponentsInParent also search inactive objects;
        /// Unity's GetComponentInParent by default skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = tr; !(t is null); t = t.parent_)
                foreach (var c in t.go.comps) if (c is T x) return x;
            return default;
        }
        public T[] GetComponentsInParent<T>()
        {
            var list = new List<T>();
            for (var t = tr; !(t is null); t = t.parent_) list.AddRange(t.go.comps.OfType<T>());
            return list.ToArray();
        }

        // Calls the named method on every behaviour of this (active) object, with or without the argument.
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            // A method name that no behaviour has is skipped without a word; Unity's SendMessage
            // by default logs an error that the message has no receiver.
            foreach (var c in comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) EngineLoop.Call(mb, methodName, value);
        }

        // Finds an active object by name, or by a path "a/b/c" (a leading '/' means from a root).
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var r in EngineLoop.roots.ToArray())
            {
                var f = FindIn(r.tr, parts);
                if (!(f is null)) return f.go;
            }
            return null;
        }
        static Transform FindIn(Transform t, string[] parts)
        {
            if (!t.go.selfActive) return null;
            if (PathMatches(t, parts)) return t;
            foreach (var c in t.children)
            {
                var f = FindIn(c, parts);
                if (!(f is null)) return f;
            }
            return null;
        }
        static bool PathMatches(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (i == 0 && parts[0] == "") return t is null;
                if (t is null || t.go.name != parts[i]) return false;
                t = t.parent_;
            }
            return true;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public Component() { go = GameObject.building; }

        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go?.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy)
                {
                    if (value && !mb.enableCalled) { mb.enableCalled = true; EngineLoop.Call(mb, "OnEnable"); }
                    else if (!value && mb.enableCalled) { mb.enableCalled = false; EngineLoop.Call(mb, "OnDisable"); }
                }
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCo(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            // A name with no matching coroutine method gives null without any log; Unity logs that
            // the coroutine couldn't be started.
            var r = EngineLoop.Call(this, methodName, value) as IEnumerator;
            return r == null ? null : EngineLoop.StartCo(this, r, methodName);
        }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCo(this, c => c.routine == routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCo(this, c => c.name == methodName);
        public void StopAllCoroutines() => EngineLoop.StopCo(this, c => true);
    }
}
