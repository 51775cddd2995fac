// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, filled, enabledState = true;
        internal EngineHost.Hooks hooks;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return (object)go == null ? null : go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        internal override string GetName() { return (object)go == null ? base.GetName() : go.name; }
        internal override void SetName(string value) { if ((object)go == null) base.SetName(value); else go.name = value; }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return go.TryGetComponent(out component); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string tag) { return go.CompareTag(tag); }
    }

    public class Behaviour : Component
    {
        public bool enabled
        {
            get { return enabledState; }
            set { if (enabledState != value) { enabledState = value; EngineHost.EnabledChanged(this); } }
        }
        public bool isActiveAndEnabled { get { return enabledState && (object)go != null && go.activeInHierarchy && awoken; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal int routineCount;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartRoutine(this, routine); }

        public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time); }
        public void CancelInvoke(string methodName) { EngineHost.CancelInvokes(this, methodName); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // Unity calls Awake and OnEnable on a new ScriptableObject; this stub only runs the
            // type's constructor, private ones included.
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
