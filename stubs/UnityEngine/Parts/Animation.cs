// Stand-in for UnityEngine's Animator: keeps parameters and the state last played per layer; every state lasts one second.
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
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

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
        }

        T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) ? (T)v : default(T); }
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetInteger(string name, int value) { parameters[name] = value; }
    }
}
