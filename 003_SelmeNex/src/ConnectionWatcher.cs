using System;
using System.Threading.Tasks;

// PLACEHOLDER: written in full by the remote client work.
internal sealed class ConnectionState : ISocketConnection
{
    public event EventHandler Connected;
    public event EventHandler<Exception> Error;
    public event EventHandler Disconnected;
    public bool IsConnected => false;
    public Task<bool> TestIsActive() => throw new NotImplementedException();
    public void Dispose() { }
}

internal sealed class ConnectionWatcher : IDisposable, ISocketConnection
{
    public ConnectionWatcher(IDeviceWatcher deviceWatcher, IRemoteSession session, IClientConfig config, ICredentialsValidator credentials)
    {
    }

    public IObservable<PairingState> ClientState => throw new NotImplementedException();

    public event EventHandler Connected;
    public event EventHandler<Exception> Error;
    public event EventHandler Disconnected;

    public bool IsConnected => false;

    public Task<bool> TestIsActive() => throw new NotImplementedException();

    public void Dispose()
    {
    }
}
