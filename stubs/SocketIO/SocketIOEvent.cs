// Stand-in for SocketIO's SocketIOEvent: an event name and its JSON data.
namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name { get; set; }
        public JSONObject data { get; set; }

        public SocketIOEvent(string name, JSONObject data)
        {
            this.name = name;
            this.data = data;
        }

        public override string ToString()
        {
            return "[SocketIOEvent: name=" + name + ", data=" + data + "]";
        }
    }
}
