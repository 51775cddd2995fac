// Stand-in for UnityEngine.GameObject: components, activeness, lookups that make what they look up.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal RectTransform tr;
        internal bool activeSelfState = true, activeH = true, asset, pending;
        internal int sceneHandle;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new RectTransform();
            tr.go = this;
            tr.awoken = true;
            tr.hooks = EngineHost.HooksFor(typeof(RectTransform));
            this.components.Add(tr);
            EngineHost.Register(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfState; } }
        public bool activeInHierarchy { get { return activeH; } }
        public Scene scene { get { return SceneManager.SceneOf(this); } }
        internal bool Live { get { return activeH && !asset && !destroyed; } }

        public void SetActive(bool value)
        {
            if (activeSelfState == value) return;
            activeSelfState = value;
            EngineHost.ActivationChanged(tr);
        }
        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return EngineHost.Add(this, componentType); }

        Component Strict(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        internal static bool CanMake(Type t)
        {
            return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
        }
        Component OrAdd(Component found, Type type) { return (object)found != null || !CanMake(type) ? found : AddComponent(type); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        // A game script is not made on demand next to one, on an object whose parent or children hold one: there the code
        // asks whether the object nests in or holds more of the same (tabs in tabs), it does not lack its own.
        public Component GetComponent(Type type) { var c = Strict(type); return (object)c != null || NextToOne(type) ? c : OrAdd(null, type); }
        bool NextToOne(Type type)
        {
            if (type.Namespace != null && type.Namespace.StartsWith("UnityEngine")) return false;
            if ((object)tr.parentTr != null && (object)tr.parentTr.go.Strict(type) != null) return true;
            foreach (var ch in tr.children) if (ch.go.Collect(type, true, true, new List<Component>())) return true;
            return false;
        }
        public bool TryGetComponent<T>(out T component) { component = (T)(object)Strict(typeof(T)); return (object)component != null; }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            if (!Collect(type, includeInactive, true, l)) Collect(type, true, true, l);
            // With no match in active children, this stub also takes an inactive one, and then
            // adds the component if it still finds none. Unity returns null instead.
            return OrAdd(l.Count > 0 ? l[0] : null, type);
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        Component GetComponentInParent(Type type)
        {
            foreach (var any in new[] { false, true })
                for (var t = tr; (object)t != null; t = (RectTransform)t.parentTr)
                {
                    if (!any && !t.go.activeH) continue;
                    var c = t.go.Strict(type);
                    if ((object)c != null) return c;
                }
            // With no match, this stub adds the component instead of returning null as Unity does.
            return OrAdd(null, type);
        }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T) l.Add((T)(object)c);
            return l.ToArray();
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<Component>();
            Collect(typeof(T), includeInactive, false, l);
            var r = new T[l.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i];
            return r;
        }

        internal bool Collect(Type type, bool includeInactive, bool firstOnly, List<Component> into)
        {
            if (!includeInactive && !activeH) return false;
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) { into.Add(c); if (firstOnly) return true; }
            foreach (var ch in tr.children)
                if (ch.go.Collect(type, includeInactive, firstOnly, into) && firstOnly) return true;
            return false;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            var parts = name.Trim('/').Split('/');
            GameObject first = null;
            foreach (var pass in new[] { true, false })
            {
                foreach (var g in EngineHost.SceneObjects())
                    if (g.name == parts[0] && (!pass || g.activeH) && (!rooted || (object)g.tr.parentTr == null)) { first = g; break; }
                if ((object)first != null) break;
            }
            // A name with no match gives a new object of that name in this stub, unlike Unity,
            // which returns null.
            if ((object)first == null) first = new GameObject(parts[0]);
            if (parts.Length == 1) return first;
            return first.tr.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var g in EngineHost.SceneObjects()) if (g.activeH && g.tag == tag) return g;
            return null;
        }
    }
}
