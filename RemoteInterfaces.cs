using System;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces.Remote;
using Quobject.SocketIoClientDotNet.Client;

internal interface IRemoteService
{
    /// <summary>
    /// file is the downloaded package that is kept; the async overload downloads it first and
    /// reports whether that succeeded.
    /// </summary>
    void RunTestPackage(TestPackage package, string file);
    void SetResult(bool relaunch);
    Task<bool> RunTestPackageAsync(TestPackage package);
    Task<bool> LockDownBrowserAsync(LockDownBrowserMsg message);
    Task<bool> SendSecondaryInfoAsync(SecondaryRemoteInfoMsg message, string address);
    void SendMessageText(string message);
    void SendMessage(ISocketSubscription session);
    /// <summary>
    /// Connect keeps the remote address that packages are downloaded from; Disconnect forgets it
    /// and clears the kept package.
    /// </summary>
    void Connect(string url);
    void Disconnect();
}

internal interface ISerializer
{
    byte[] Serialize<T>(T value);
    T Deserialize<T>(byte[] data);
    /// <summary>
    /// Maps a type name received over the wire back to a CLR type for Deserialize.
    /// </summary>
    Type ResolveType(string typeName);
}

internal interface IHasSerializer
{
    ISerializer GetSerializer();
}

internal interface ISocketBase
{
    /// <summary>
    /// This handler receives an ack object so it can answer the sender.
    /// </summary>
    void OnAck(string eventName, Action<IAck, object> handler);
    void EmitAck(string eventName, IAck ack, object[] args);
    void Close();
}

internal partial interface ISocketClient : ISocketBase
{
    void On(string eventName, Action handler);
    void On(string eventName, Action<object> handler);
    void Emit(string eventName, object[] args);
    void Open();
}

internal interface ISocketFactory
{
    /// <summary>
    /// The socket is created with the Socket.IO client options; Open must be called on it before
    /// use.
    /// </summary>
    ISocketClient CreateSocket(string uri, IO.Options options);
}

internal interface IUrlResolver
{
    /// <summary>
    /// Returns a value at once and also reports the resolved URL through onResolved.
    /// </summary>
    string Resolve(string url, Action<string> onResolved);
}
