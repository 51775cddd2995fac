// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. Persistent listeners are the scene's wiring (made by the
// game's scene building through AddPersistentListener); RemoveAllListeners keeps them, their call state turns them off.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum UnityEventCallState { Off = 0, RuntimeOnly = 2 }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
        internal List<Delegate> persistent = new List<Delegate>();
        Dictionary<int, UnityEventCallState> persistentStates = new Dictionary<int, UnityEventCallState>();

        // Instantiate's copy: persistent listeners go with it (rebind: onto the copied objects), runtime ones do not.
        internal UnityEventBase Copy(Converter<Delegate, Delegate> rebind)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = new List<Delegate>();
            copy.persistent = persistent.ConvertAll(rebind);
            copy.persistentStates = new Dictionary<int, UnityEventCallState>(persistentStates);
            return copy;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state) { persistentStates[index] = state; }
        public void RemoveAllListeners() { calls.Clear(); }
        public int GetPersistentEventCount() { return persistent.Count; }
        internal void Add(Delegate d) { calls.Add(d); }
        internal void Remove(Delegate d) { calls.Remove(d); }
        internal Delegate[] Snapshot()
        {
            var all = new List<Delegate>();
            for (int i = 0; i < persistent.Count; i++)
            {
                UnityEventCallState state;
                if (!persistentStates.TryGetValue(i, out state) || state != UnityEventCallState.Off) all.Add(persistent[i]);
            }
            all.AddRange(calls);
            return all.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void AddPersistentListener(UnityAction call) { persistent.Add(call); }
        public void Invoke() { foreach (var d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        /// <summary>
        /// Unity's runtime UnityEvent has no such public method; persistent listeners come from the
        /// editor tools there.
        /// </summary>
        public void AddPersistentListener(UnityAction<T0> call) { persistent.Add(call); }
        public void Invoke(T0 arg0) { foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}
