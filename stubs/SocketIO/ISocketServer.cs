// Stand-in for the socket.io game server connection: the in-process server the SocketIOComponent hands events to.
namespace SocketIO
{
    public interface ISocketServer
    {
        void OnEmit(SocketIOComponent socket, string ev, JSONObject data);
    }
}
