// Stand-in for UnityEngine's Animator: keeps parameters and the state last played per layer; every state lasts one second.
// A clip's events, as the scene or prefab holds them (AddEvent), are raised: when what starts the clip happens (the
// state played, a bool set true, a trigger or an integer set; "" the state it enters when enabled), each event's
// method is sent to the object's scripts that many seconds later. A clip holds an event once (a prefab set up again).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;
        internal float start;
        public bool IsName(string name) { return this.name == name; }
        public float length { get { return 1f; } }
        public float normalizedTime { get { return (Time.time - start) / length; } }
    }

    public class Animator : Behaviour
    {
        struct ClipEvent
        {
            public string start, method;
            public float time;
        }

        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        readonly List<ClipEvent> events = new List<ClipEvent>();

        public void AddEvent(string start, float time, string method)
        {
            var e = new ClipEvent { start = start, time = time, method = method };
            if (!events.Contains(e)) events.Add(e);
        }

        void Raise(string start)
        {
            foreach (ClipEvent e in events)
            {
                if (e.start != start) continue;
                foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
                    if (EngineHost.FindMethod(script.GetType(), e.method) != null) script.Invoke(e.method, e.time);
            }
        }

        void OnEnable() { Raise(""); }

        AnimatorStateInfo State(int layer)
        {
            AnimatorStateInfo s;
            if (!states.TryGetValue(layer, out s)) states[layer] = s = new AnimatorStateInfo { name = "", start = Time.time };
            return s;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return State(layerIndex); }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            states[layer < 0 ? 0 : layer] = new AnimatorStateInfo { name = stateName, start = Time.time - normalizedTime };
            Raise(stateName);
        }

        T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) ? (T)v : default(T); }
        public void SetTrigger(string name) { parameters[name] = true; Raise(name); }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            parameters[name] = value;
            if (value && !was) Raise(name);
        }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetInteger(string name, int value) { parameters[name] = value; Raise(name); }
    }
}
