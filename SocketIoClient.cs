using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Quobject.EngineIoClientDotNet.ComponentEmitter;
using Quobject.SocketIoClientDotNet.Client;

/// <summary>
/// Makes Socket.IO clients over SocketIoClientDotNet.
/// </summary>
internal sealed class SocketIoFactory : ISocketFactory
{
    public ISocketClient CreateSocket(string uri, IO.Options options) => new SocketIoClient(IO.Socket(uri, options));
}

/// <summary>
/// One Socket.IO connection. Arguments and answers that are plain objects are sent as JSON objects
/// with their property names, since the library only takes JSON tokens and primitive values.
/// </summary>
internal sealed class SocketIoClient : ISocketClient
{
    private readonly Socket socket;

    public SocketIoClient(Socket socket)
    {
        this.socket = socket;
    }

    public void On(string eventName, Action handler) => socket.On(eventName, handler);

    public void On(string eventName, Action<object> handler) => socket.On(eventName, handler);

    /// <summary>
    /// The handler gets the event's first argument and the answer to the server's acknowledgement
    /// (null when the server asked for none).
    /// </summary>
    public void OnAck(string eventName, Action<IAck, object> handler) => socket.On(eventName, new AckListener(handler));

    public void OnWithAck(string eventName, Action<IAck, object> handler) => OnAck(eventName, handler);

    public void Emit(string eventName, object[] args) => socket.Emit(eventName, ToJson(args));

    public void EmitAck(string eventName, IAck ack, object[] args) => socket.Emit(eventName, ack, ToJson(args));

    public void EmitWithAck(string eventName, IAck ack, object[] args) => EmitAck(eventName, ack, args);

    public void Open() => socket.Open();

    public void Close() => socket.Close();

    private static object[] ToJson(object[] args) =>
        args.Select(x => x == null || x is string || x is JToken || x.GetType().IsPrimitive ? x : JToken.FromObject(x)).ToArray();

    private sealed class AckListener : IListener
    {
        private static int lastId;
        private readonly int id = Interlocked.Increment(ref lastId);
        private readonly Action<IAck, object> handler;

        public AckListener(Action<IAck, object> handler)
        {
            this.handler = handler;
        }

        public int GetId() => id;

        public int CompareTo(IListener other) => id.CompareTo(other.GetId());

        /// <summary>
        /// The library appends its acknowledgement to the event's arguments.
        /// </summary>
        public void Call(params object[] args)
        {
            var ack = args.LastOrDefault() as IAck;
            handler(ack == null ? null : new JsonAck(ack), args.FirstOrDefault(x => !(x is IAck)));
        }
    }

    private sealed class JsonAck : IAck
    {
        private readonly IAck ack;

        public JsonAck(IAck ack)
        {
            this.ack = ack;
        }

        public void Call(params object[] args) => ack.Call(ToJson(args));
    }
}
