// Stand-in for UnityEngine.SceneManagement: scene names and membership, loads that destroy the previous scene's objects, scene events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.Info Info { get { return SceneManager.Get(handle); } }
        public string name { get { var i = Info; return i == null ? null : i.name; } }
        public int buildIndex { get { var i = Info; return i == null ? -1 : i.buildIndex; } }
        /// <summary>
        /// Unity gives the scene asset's real project path; this stub builds one from a fixed
        /// folder and the scene name, and gives "" for a scene with no build index.
        /// </summary>
        public string path { get { var i = Info; return i == null || i.buildIndex < 0 ? "" : "Assets/Scenes/" + i.name + ".unity"; } }
        public bool IsValid() { return Info != null; }
    }

    public static class SceneManager
    {
        internal sealed class Info { public int handle, buildIndex; public string name; public bool loaded; }
        const int KeptHandle = -1;
        static readonly Dictionary<int, Info> scenes = new Dictionary<int, Info>();
        static readonly Dictionary<string, int> buildIndices = new Dictionary<string, int>();
        static readonly List<KeyValuePair<Scene, LoadSceneMode>> pendingLoaded = new List<KeyValuePair<Scene, LoadSceneMode>>();
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static int nextHandle, active, creating;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static Info Get(int handle) { Info i; return scenes.TryGetValue(handle, out i) ? i : null; }
        internal static int NewObjectScene { get { return creating; } }

        internal static void ResetScenes()
        {
            scenes.Clear(); buildIndices.Clear(); pendingLoaded.Clear(); pendingOps.Clear();
            nextHandle = 0;
            scenes[KeptHandle] = new Info { handle = KeptHandle, buildIndex = -1, name = "DontDestroyOnLoad", loaded = true };
            active = creating = NewScene("menu").handle;
        }
        static Info NewScene(string name)
        {
            int bi;
            if (!buildIndices.TryGetValue(name, out bi)) { bi = buildIndices.Count; buildIndices[name] = bi; }
            var i = new Info { handle = ++nextHandle, buildIndex = bi, name = name, loaded = true };
            scenes[i.handle] = i;
            return i;
        }

        internal static Scene SceneOf(GameObject g)
        {
            if (g.asset) return new Scene(0);
            Transform t = g.tr;
            while ((object)t.parentTr != null) t = t.parentTr;
            return new Scene(t.go.sceneHandle);
        }
        internal static void KeepOnLoad(Object target)
        {
            var g = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if ((object)g == null || g.asset) return;
            if ((object)g.tr.parentTr != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.sceneHandle = KeptHandle;
        }

        public static int sceneCount { get { int n = 0; foreach (var i in scenes.Values) if (i.handle != KeptHandle && i.loaded) n++; return n; } }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static Scene GetSceneAt(int index)
        {
            int n = 0;
            foreach (var i in scenes.Values) if (i.handle != KeptHandle && i.loaded && n++ == index) return new Scene(i.handle);
            return new Scene(0);
        }
        static void SetActive(int handle)
        {
            var old = active;
            active = creating = handle;
            if (old != active && activeSceneChanged != null) activeSceneChanged(new Scene(old), new Scene(handle));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, mode); }

        /// <summary>
        /// Any name is accepted and given the next free build index, while Unity refuses a scene
        /// that is not in the build settings. In Single mode the old scenes' root objects are
        /// destroyed at once, not on the next frame as in Unity, and sceneLoaded waits for the next
        /// FrameStart.
        /// </summary>
        static void Load(string name, LoadSceneMode mode)
        {
            var s = NewScene(name);
            if (mode == LoadSceneMode.Single)
            {
                var old = new List<Info>();
                foreach (var i in scenes.Values) if (i.handle != KeptHandle && i.handle != s.handle && i.loaded) old.Add(i);
                foreach (var i in old) Unload(i);
                SetActive(s.handle);
            }
            creating = s.handle;
            pendingLoaded.Add(new KeyValuePair<Scene, LoadSceneMode>(new Scene(s.handle), mode));
        }

        static void Unload(Info i)
        {
            foreach (var g in EngineHost.Roots()) if (g.sceneHandle == i.handle) Object.DestroyImmediate(g);
            i.loaded = false;
            if (sceneUnloaded != null) sceneUnloaded(new Scene(i.handle));
            scenes.Remove(i.handle);
        }

        /// <summary>
        /// The scene's objects are destroyed during this call, while Unity unloads over later
        /// frames; the returned operation completes only at the next FrameStart.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            var i = Get(scene.handle);
            if (i == null || i.handle == KeptHandle) return null;
            if (creating == i.handle) creating = active;
            if (active == i.handle)
            {
                foreach (var o in scenes.Values) if (o.handle != KeptHandle && o.handle != i.handle && o.loaded) { SetActive(o.handle); break; }
            }
            Unload(i);
            pendingOps.Add(op);
            return op;
        }

        internal static void FrameStart()
        {
            if (pendingLoaded.Count > 0)
            {
                var l = pendingLoaded.ToArray();
                pendingLoaded.Clear();
                foreach (var p in l) if (sceneLoaded != null) sceneLoaded(p.Key, p.Value);
            }
            if (pendingOps.Count > 0)
            {
                var ops = pendingOps.ToArray();
                pendingOps.Clear();
                foreach (var op in ops) op.Complete();
            }
        }
        internal static void FrameEnd() { creating = active; }
    }
}
