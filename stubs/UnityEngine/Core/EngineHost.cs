// Stand-in for the Unity player loop: the API the host and tests drive (frames, reset, keys), lifecycle, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Every frame advances time by exactly this step, whereas Unity's deltaTime follows the
        /// real length of each frame; Run(1f) therefore always runs 30 frames.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        public static string ResourcesDir = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string DataDir = "data";
        public static bool DebugBuild;
        public static bool QuitRequested;
        public static event Action<float> OnTweens;

        internal static double time, unscaledTime;
        // The host's clock: seconds of frames run and of time in the background since the process began; no reset clears it.
        public static double HostTime { get; private set; }
        internal static int frameCount;
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysHeld = new HashSet<KeyCode>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> comps = new List<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static int deadObjects, deadComps;
        static bool inEndOfFrame;

        // seed: Random's seed; none seeds from the clock, differently at each start, as the engine does.
        public static void Reset(string dataDir, bool debugBuild, int? seed = null)
        {
            // Unlike unloading a scene in Unity, this marks every object and component destroyed
            // without calling OnDisable or OnDestroy on any of them.
            foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
            objects.Clear(); comps.Clear(); routines.Clear(); invokes.Clear(); destroyQueue.Clear();
            deadObjects = deadComps = 0;
            pendingKeys.Clear(); keysDown.Clear(); keysHeld.Clear();
            time = unscaledTime = 0; frameCount = 0; Input.touchFrame = -1; Time.timeScale = 1f;
            DataDir = dataDir; DebugBuild = debugBuild; QuitRequested = false;
            Directory.CreateDirectory(dataDir);
            SceneManager.ResetScenes();
            Resources.ResetCache();
            PlayerPrefs.Load();
            SystemInfo.ResetId();
            Random.InitState(seed ?? Environment.TickCount);
            Screen.ResetScreen();
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        public static void PressKey(KeyCode key) { pendingKeys.Add(key); }

        // The app goes to the background for seconds and comes back: OnApplicationPause(true), then (false), to the
        // active components that have it; the engine's time stands still meanwhile, the host's clock runs on.
        public static void Pause(float seconds)
        {
            SendPause(true);
            HostTime += seconds;
            SendPause(false);
        }

        static void SendPause(bool paused)
        {
            foreach (var c in comps.ToArray())
            {
                var m = Ready(c) ? FindMethod(c.GetType(), "OnApplicationPause") : null;
                if (m != null && m.GetParameters().Length == 1) Call(c, m, new object[] { paused });
            }
        }

        public static List<GameObject> Roots()
        {
            var l = new List<GameObject>();
            foreach (var g in SceneObjects()) if ((object)g.tr.parentTr == null) l.Add(g);
            return l;
        }

        public static void Frame()
        {
            frameCount++;
            time += FrameTime * Time.timeScale;
            unscaledTime += FrameTime;
            HostTime += FrameTime;
            keysDown.Clear(); keysDown.UnionWith(pendingKeys);
            keysHeld.Clear(); keysHeld.UnionWith(pendingKeys);
            pendingKeys.Clear();
            SceneManager.FrameStart();

            for (int i = 0; i < comps.Count; i++)
            {
                var c = comps[i];
                // Start is called like any other method and its return value is dropped, so an
                // IEnumerator Start only creates its enumerator and does not run as a coroutine
                // the way Unity runs it.
                if (!c.started && Ready(c)) { c.started = true; if (c.hooks.Start != null) Call(c, c.hooks.Start, null); }
            }
            int n = comps.Count;
            for (int i = 0; i < n; i++)
            {
                var c = comps[i];
                if (c.hooks.Update != null && c.started && Ready(c)) Call(c, c.hooks.Update, null);
            }
            StepRoutines(false);
            RunInvokes();
            var tw = OnTweens;
            if (tw != null)
            {
                try { tw(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
            }
            n = comps.Count;
            for (int i = 0; i < n; i++)
            {
                var c = comps[i];
                if (c.hooks.LateUpdate != null && c.started && Ready(c)) Call(c, c.hooks.LateUpdate, null);
            }
            StepRoutines(true);
            RunDestroys();
            SceneManager.FrameEnd();
            if (deadComps > 0) { comps.RemoveAll(c => c.destroyed); deadComps = 0; }
            if (deadObjects > 64) { objects.RemoveAll(g => g.destroyed); deadObjects = 0; }
        }

        static bool Ready(Component c)
        {
            return !c.destroyed && c.awoken && c.enabledState && c.go.activeH && !c.go.asset;
        }

        // ---- reflection ----
        internal sealed class Hooks
        {
            /// <summary>
            /// Only these seven messages are dispatched; FixedUpdate, OnGUI and the physics and
            /// collision callbacks that Unity sends are never called.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }
        static readonly Dictionary<Type, Hooks> hookCache = new Dictionary<Type, Hooks>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static Hooks HooksFor(Type t)
        {
            Hooks h;
            if (hookCache.TryGetValue(t, out h)) return h;
            h = new Hooks();
            if (!typeof(Transform).IsAssignableFrom(t))
            {
                h.Awake = Lifecycle(t, "Awake"); h.OnEnable = Lifecycle(t, "OnEnable"); h.Start = Lifecycle(t, "Start");
                h.Update = Lifecycle(t, "Update"); h.LateUpdate = Lifecycle(t, "LateUpdate");
                h.OnDisable = Lifecycle(t, "OnDisable"); h.OnDestroy = Lifecycle(t, "OnDestroy");
            }
            hookCache[t] = h;
            return h;
        }
        static MethodInfo Lifecycle(Type t, string name)
        {
            var m = FindMethod(t, name);
            return m != null && m.GetParameters().Length == 0 ? m : null;
        }
        internal static MethodInfo FindMethod(Type t, string name)
        {
            var key = new KeyValuePair<Type, string>(t, name);
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var tt = t; tt != null && m == null; tt = tt.BaseType)
                foreach (var mi in tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; if (mi.GetParameters().Length == 0) break; }
            methodCache[key] = m;
            return m;
        }
        internal static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name);
                if (t != null) return t;
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types; }
                foreach (var t in ts) if (t != null && t.Name == name) return t;
            }
            return null;
        }
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // ---- objects and lifecycle ----
        internal static void Register(GameObject g)
        {
            g.sceneHandle = SceneManager.NewObjectScene;
            objects.Add(g);
        }
        internal static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                var g = objects[i];
                if (!g.destroyed && !g.asset) yield return g;
            }
        }
        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (var g in SceneObjects()) { if ((object)g == go) return i; if ((object)g.tr.parentTr == null) i++; }
            return 0;
        }
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (var g in SceneObjects()) if (includeInactive || g.activeH) yield return g;
                yield break;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                foreach (var g in SceneObjects()) if (includeInactive || g.activeH) yield return g.tr;
                yield break;
            }
            for (int i = 0; i < comps.Count; i++)
            {
                var c = comps[i];
                if (c.destroyed || c.go.asset || !type.IsInstanceOfType(c)) continue;
                if (!includeInactive && !c.go.activeH) continue;
                yield return c;
            }
        }

        internal static Component Add(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return go.tr;
            if (!GameObject.CanMake(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GameObject.CanMake(rc.m_Type0) && go.GetComponents(rc.m_Type0).Length == 0) Add(go, rc.m_Type0);
            var c = Create(go, type);
            if (go.activeH && !go.asset) Activate(c);
            return c;
        }
        static Component Create(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            c.hooks = HooksFor(type);
            go.components.Add(c);
            if (!go.asset) comps.Add(c);
            return c;
        }

        static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (!c.filled) { c.filled = true; Fill(c); }
                if (c.hooks.Awake != null) Call(c, c.hooks.Awake, null);
                if (c.destroyed || !c.go.activeH) return;
            }
            if (c.enabledState && c.hooks.OnEnable != null) Call(c, c.hooks.OnEnable, null);
        }
        static void Deactivate(Component c)
        {
            if (c.awoken && c.enabledState && c.hooks.OnDisable != null) Call(c, c.hooks.OnDisable, null);
            var mb = c as MonoBehaviour;
            if ((object)mb != null) StopRoutines(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if ((object)b.go == null || !b.go.activeH || b.go.asset || b.destroyed) return;
            if (b.enabledState)
            {
                if (!b.awoken) Activate(b);
                else if (b.hooks.OnEnable != null) Call(b, b.hooks.OnEnable, null);
            }
            else if (b.awoken && b.hooks.OnDisable != null) Call(b, b.hooks.OnDisable, null);
        }

        internal static void ActivationChanged(Transform t)
        {
            var changed = new List<GameObject>();
            MarkActive(t, changed);
            foreach (var g in changed)
            {
                if (!g.pending) continue;
                g.pending = false;
                if (g.asset || g.destroyed) continue;
                bool now = g.activeH;
                foreach (var c in g.components.ToArray())
                {
                    if (g.activeH != now) break;
                    if (c.destroyed || c is Transform) continue;
                    if (now) Activate(c); else Deactivate(c);
                }
            }
        }
        static void MarkActive(Transform t, List<GameObject> changed)
        {
            var g = t.go;
            if (g.destroyed) return;
            bool now = g.activeSelfState && ((object)t.parentTr == null || t.parentTr.go.activeH);
            if (now == g.activeH) return;
            g.activeH = now;
            g.pending = !g.pending;
            if (g.pending) changed.Add(g);
            foreach (var ch in t.children.ToArray()) MarkActive(ch, changed);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + t));
        }
        static void RunDestroys()
        {
            if (destroyQueue.Count == 0) return;
            var due = new List<Object>();
            destroyQueue.RemoveAll(p => { if (p.Value <= time + 1e-6) { due.Add(p.Key); return true; } return false; });
            foreach (var o in due) if (o) DestroyNow(o);
        }
        internal static void DestroyNow(Object obj)
        {
            var g = obj as GameObject;
            if ((object)g != null)
            {
                DestroyTree(g);
                if ((object)g.tr.parentTr != null) { g.tr.parentTr.children.Remove(g.tr); g.tr.parentTr = null; }
                return;
            }
            var c = obj as Component;
            if ((object)c != null)
            {
                // Unity refuses to destroy a Transform and logs an error; here destroying a
                // Transform destroys its whole GameObject.
                if (c is Transform) { DestroyNow(c.go); return; }
                if ((object)c.go != null && c.go.Live) Deactivate(c);
                KillComponent(c);
                if ((object)c.go != null) c.go.components.Remove(c);
                return;
            }
            obj.destroyed = true;
        }
        static void DestroyTree(GameObject g)
        {
            if (g.destroyed) return;
            if (g.Live)
            {
                g.activeH = false;
                foreach (var c in g.components.ToArray()) if (!c.destroyed && !(c is Transform)) Deactivate(c);
            }
            g.destroyed = true;
            deadObjects++;
            foreach (var c in g.components.ToArray()) KillComponent(c);
            foreach (var ch in g.tr.children.ToArray()) DestroyTree(ch.go);
        }
        static void KillComponent(Component c)
        {
            if (c.destroyed) return;
            bool call = c.awoken && c.hooks.OnDestroy != null && !c.go.asset;
            if (call) Call(c, c.hooks.OnDestroy, null);
            c.destroyed = true;
            deadComps++;
            var mb = c as MonoBehaviour;
            if ((object)mb != null) { StopRoutines(mb); CancelInvokes(mb, null); }
        }

        // ---- coroutines ----
        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public bool done, endOfFrame, timed;
            public int resumeFrame;
            public double until;
            public Routine waitFor;
            public AsyncOperation waitOp;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) return null;
            if (owner.destroyed || (object)owner.go == null || !owner.go.activeH)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { owner = owner };
            r.handle = new Coroutine { routine = r };
            r.stack.Push(e);
            routines.Add(r);
            owner.routineCount++;
            Step(r);
            return r.handle;
        }

        static void Step(Routine r)
        {
            r.endOfFrame = false; r.waitFor = null; r.waitOp = null; r.timed = false; r.resumeFrame = 0;
            while (!r.done)
            {
                var top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(r); return; }
                if (r.done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) { Finish(r); return; }
                    continue;
                }
                var y = top.Current;
                var ie = y as IEnumerator;
                if (ie != null) { r.stack.Push(ie); continue; }
                var co = y as Coroutine;
                if (co != null) { if (co.routine != null && !co.routine.done) { r.waitFor = co.routine; return; } continue; }
                var ws = y as WaitForSeconds;
                if (ws != null) { r.until = time + ws.seconds - 1e-6; r.timed = true; r.resumeFrame = frameCount + 1; return; }
                if (y is WaitForEndOfFrame) { r.endOfFrame = true; if (inEndOfFrame) r.resumeFrame = frameCount + 1; return; }
                var op = y as AsyncOperation;
                if (op != null) { if (!op.isDone) { r.waitOp = op; return; } continue; }
                r.resumeFrame = frameCount + 1;
                return;
            }
        }

        static void Finish(Routine r)
        {
            if (r.done) return;
            r.done = true;
            r.owner.routineCount--;
        }

        static void StepRoutines(bool endOfFrame)
        {
            if (routines.Count == 0) return;
            inEndOfFrame = endOfFrame;
            var snap = routines.ToArray();
            var waiting = false;
            foreach (var r in snap)
            {
                if (r.done) continue;
                if (r.owner.destroyed || !r.owner.go.activeH) { Finish(r); continue; }
                if (r.endOfFrame != endOfFrame) continue;
                if (frameCount < r.resumeFrame) continue;
                if (r.waitFor != null && !r.waitFor.done) { waiting = true; continue; }
                if (r.waitOp != null && !r.waitOp.isDone) continue;
                if (r.timed && time < r.until) continue;
                Step(r);
            }
            for (bool again = waiting; again; )
            {
                again = false;
                foreach (var r in snap)
                    if (!r.done && r.waitFor != null && r.waitFor.done && r.endOfFrame == endOfFrame && !r.owner.destroyed && r.owner.go.activeH) { Step(r); again = true; }
            }
            inEndOfFrame = false;
            routines.RemoveAll(r => r.done);
        }

        static void StopRoutines(MonoBehaviour owner)
        {
            if (owner.routineCount <= 0) return;
            foreach (var r in routines) if (!r.done && r.owner == (object)owner) Finish(r);
        }

        // ---- invoke ----
        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public double at;
            public bool dead;
        }
        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, at = time + delay - 1e-6 });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (var e in invokes) if (e.owner == (object)owner && (name == null || e.name == name)) e.dead = true;
        }
        static void RunInvokes()
        {
            if (invokes.Count == 0) return;
            foreach (var e in invokes.ToArray())
            {
                if (e.dead || time < e.at) continue;
                if (e.owner.destroyed) { e.dead = true; continue; }
                e.dead = true;
                var m = FindMethod(e.owner.GetType(), e.name);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called."); continue; }
                Call(e.owner, m, null);
            }
            invokes.RemoveAll(e => e.dead);
        }

        // ---- blank wiring of serialized fields; a string is "", as Unity serialises it ----
        static readonly Dictionary<Type, FieldInfo[]> fillCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FillFields(Type t)
        {
            FieldInfo[] r;
            if (fillCache.TryGetValue(t, out r)) return r;
            var l = new List<FieldInfo>();
            for (var tt = t; tt != null && tt != typeof(MonoBehaviour) && tt != typeof(Behaviour) && tt != typeof(Component); tt = tt.BaseType)
            {
                if (tt.Namespace != null && tt.Namespace.StartsWith("UnityEngine")) continue;
                foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string) || f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.IsDefined(typeof(HideInInspector), true)) continue;
                    var ft = f.FieldType;
                    // Fields of abstract types or of the listed base classes are left null, as
                    // Unity leaves them.
                    if (ft.IsAbstract || ft == typeof(Object) || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || ft == typeof(ScriptableObject)) continue;
                    l.Add(f);
                }
            }
            r = l.ToArray();
            fillCache[t] = r;
            return r;
        }

        /// <summary>
        /// Unity leaves an unassigned serialized object reference null; this stub fills each null
        /// one instead. A GameObject or Transform field gets a new child object named after the
        /// field. A component field gets the nearest matching component on this object or a parent,
        /// or else a new one on such a child. A ScriptableObject field gets a new instance, and
        /// other object types get a blank instance.
        /// </summary>
        static void Fill(Component c)
        {
            var fields = FillFields(c.GetType());
            if (fields.Length == 0) return;
            foreach (var f in fields)
            {
                if (f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft == typeof(GameObject)) v = Child(c.go, f.Name);
                else if (typeof(Transform).IsAssignableFrom(ft)) v = Child(c.go, f.Name).tr;
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    for (Transform t = c.go.tr; v == null && (object)t != null; t = t.parentTr)
                        foreach (var a in t.go.components) if (!a.destroyed && ft.IsInstanceOfType(a)) { v = a; break; }
                    // For a field named target whose component type is on neither this object nor
                    // a parent, a child GameObject named target is made and the component is added
                    // to it; Add also adds any types its RequireComponent attributes ask for.
                    if (v == null) v = Add(Child(c.go, f.Name), ft);
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(ft)) v = ScriptableObject.CreateInstance(ft);
                else v = Blank(ft, f.Name);
                if (v != null) f.SetValue(c, v);
            }
        }
        static GameObject Child(GameObject parent, string name)
        {
            var g = new GameObject(name);
            g.asset = parent.asset;
            g.tr.SetParent(parent.tr, false);
            return g;
        }
        internal static Object Blank(Type t, string name)
        {
            try
            {
                var o = (Object)Activator.CreateInstance(t, true);
                o.name = name;
                return o;
            }
            catch (Exception) { return null; }
        }

        internal static GameObject NewAsset(string name)
        {
            var g = new GameObject(name);
            g.asset = true;
            return g;
        }

        // ---- instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original is Component ? ((Component)original).go : null);
            if ((object)srcGo == null)
            {
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            if ((object)parent != null) root.tr.SetParent(parent, worldStays);
            GoLive(root, (object)parent == null || !parent.go.asset);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(src.name);
            g.asset = true;
            g.activeH = false;
            g.activeSelfState = src.activeSelfState;
            g.tag = src.tag; g.layer = src.layer;
            map[src] = g;
            map[src.tr] = g.tr;
            g.tr.CopyTransform(src.tr);
            foreach (var c in src.components)
            {
                if (c.destroyed || c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = g;
                cc.hooks = c.hooks ?? HooksFor(c.GetType());
                cc.enabledState = c.enabledState;
                cc.filled = c.filled;
                g.components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (var ch in src.tr.children)
            {
                if (ch.destroyed) continue;
                var cg = CloneTree(ch.go, map, pairs);
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }
        static void GoLive(GameObject g, bool live)
        {
            if (live) MarkLive(g);
            ActivationChanged(g.tr);
        }
        static void MarkLive(GameObject g)
        {
            g.asset = false;
            g.activeH = false;
            foreach (var c in g.components) if (!(c is Transform)) comps.Add(c);
            foreach (var ch in g.tr.children) MarkLive(ch.go);
        }

        static readonly Dictionary<Type, FieldInfo[]> copyCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] CopyFieldsOf(Type t)
        {
            FieldInfo[] r;
            if (copyCache.TryGetValue(t, out r)) return r;
            var l = new List<FieldInfo>();
            for (var tt = t; tt != null && tt != typeof(Component) && tt != typeof(Object) && tt != typeof(object); tt = tt.BaseType)
            {
                bool engine = tt.Namespace != null && tt.Namespace.StartsWith("UnityEngine");
                if (tt == typeof(MonoBehaviour) || tt == typeof(Behaviour)) continue;
                foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    if (!engine && (f.IsNotSerialized || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    l.Add(f);
                }
            }
            r = l.ToArray();
            copyCache[t] = r;
            return r;
        }
        static bool Serializable(Type t)
        {
            // Every value type counts as serializable here, while Unity serializes a custom struct
            // only when it is marked Serializable, so such a struct field is copied into a clone
            // where Unity would leave its default value.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType && !t.IsInterface && !t.IsAbstract;
        }
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in CopyFieldsOf(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            object m;
            if (map.TryGetValue(v, out m)) return m;
            if (v is Delegate) return null;
            if (v is Events.UnityEventBase)
                return map[v] = ((Events.UnityEventBase)v).Copy(d => Remap(d, map));
            if (v is Object || depth > 8) return v;
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)v;
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in l) { var c = CopyValue(x, map, depth + 1); if (c != null || !(x is Delegate)) nl.Add(c); }
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry x in (IDictionary)v) if (!(x.Value is Delegate)) nd[x.Key] = CopyValue(x.Value, map, depth + 1);
                return nd;
            }
            bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
            if ((!t.IsSerializable && !engine) || (t.IsGenericType && !engine) || (t.Namespace != null && t.Namespace.StartsWith("System"))) return v;
            var n = memberwiseClone.Invoke(v, null);
            map[v] = n;
            for (var tt = t; tt != null && tt != typeof(object); tt = tt.BaseType)
                foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
            return n;
        }
        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            object t = d.Target, m;
            if (t == null) return d;
            if (map.TryGetValue(t, out m)) return Delegate.CreateDelegate(d.GetType(), m, d.Method);
            if (t is Object) return d;
            var c = memberwiseClone.Invoke(t, null);
            foreach (var f in t.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(t) != null && map.TryGetValue(f.GetValue(t), out m)) f.SetValue(c, m);
            return Delegate.CreateDelegate(d.GetType(), c, d.Method);
        }
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
