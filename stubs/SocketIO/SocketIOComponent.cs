// Stand-in for SocketIO's SocketIOComponent: carries events to and from the in-process stand-in server; server events are queued and raised in Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SocketIO
{
    public class SocketIOComponent : MonoBehaviour
    {
        public static ISocketServer server;
        static readonly List<SocketIOComponent> live = new List<SocketIOComponent>();

        public string url;
        public bool IsConnected { get; private set; }

        readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        readonly List<SocketIOEvent> queue = new List<SocketIOEvent>();

        public static int PendingCount
        {
            get
            {
                int count = 0;
                foreach (SocketIOComponent s in live) if (s != null) count += s.queue.Count;
                return count;
            }
        }

        void Awake() { Register(); }
        void OnDestroy() { live.Remove(this); queue.Clear(); }
        void Register() { if (!live.Contains(this)) live.Add(this); }

        public void Connect()
        {
            if (IsConnected) return;
            IsConnected = true;
            Deliver("connect", null);
        }

        public void Close()
        {
            if (!IsConnected) return;
            IsConnected = false;
            Deliver("disconnect", null);
        }

        public void Drop() { Close(); }

        public void Emit(string ev) { Emit(ev, null); }
        public void Emit(string ev, JSONObject data)
        {
            // The server handles the event synchronously inside this call; SocketIO's own
            // component sends it over a WebSocket instead.
            if (!IsConnected || server == null)
            {
                Debug.Log("SocketIO: not connected, dropped '" + ev + "'");
                return;
            }
            // Sent as text, as over the wire: the server gets its own copy.
            server.OnEmit(this, ev, data == null ? null : new JSONObject(data.ToString()));
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            List<Action<SocketIOEvent>> list;
            if (!handlers.TryGetValue(ev, out list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        public void Deliver(string ev, JSONObject data)
        {
            Register();
            queue.Add(new SocketIOEvent(ev, data));
        }

        void Update()
        {
            if (queue.Count == 0) return;
            List<SocketIOEvent> batch = new List<SocketIOEvent>(queue);
            queue.Clear();
            foreach (SocketIOEvent e in batch) EmitEvent(e);
        }

        public void EmitEvent(SocketIOEvent e)
        {
            List<Action<SocketIOEvent>> list;
            if (!handlers.TryGetValue(e.name, out list)) return;
            foreach (Action<SocketIOEvent> h in list.ToArray())
            {
                try { h(e); }
                catch (Exception ex) { Debug.LogError(ex.ToString()); }
            }
        }
    }
}
