using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using SelmeNex.Domain.Interfaces.Remote;
using SelmeNex.Domain.Services.Application.Remote;

/// <summary>
/// The watcher's connection as RemoteAddressHub.WatchConnection reports it; it reads the watcher.
/// </summary>
internal sealed class ConnectionState : ISocketConnection
{
    private readonly ConnectionWatcher watcher;

    public ConnectionState(ConnectionWatcher watcher)
    {
        this.watcher = watcher;
    }

    public event EventHandler Connected { add => watcher.Connected += value; remove => watcher.Connected -= value; }
    public event EventHandler<Exception> Error { add => watcher.Error += value; remove => watcher.Error -= value; }
    public event EventHandler Disconnected { add => watcher.Disconnected += value; remove => watcher.Disconnected -= value; }
    public bool IsConnected => watcher.IsConnected;
    public Task<bool> TestIsActive() => watcher.TestIsActive();

    /// <summary>
    /// The watcher belongs to the ConnectionCoordinator, which disposes it.
    /// </summary>
    public void Dispose() { }
}

/// <summary>
/// The socket to the remote server: finds the server, pairs, takes its test package and runs its
/// commands on the session. The work runs one job at a time in the background; errors are logged.
/// </summary>
internal sealed class ConnectionWatcher : IDisposable, ISocketConnection
{
    private readonly IDeviceWatcher deviceWatcher;
    private readonly IRemoteSession session;
    private readonly IClientConfig config;
    private readonly ICredentialsValidator credentials;
    private readonly ISocketFactory socketFactory;
    private readonly BehaviorSubject<PairingState> state = new BehaviorSubject<PairingState>(PairingState.Discovery);
    private readonly SerialDisposable discovery = new SerialDisposable();
    private readonly object gate = new object();
    private Task jobs = Task.CompletedTask;
    private DeviceInfoProvider deviceInfo;
    private ISocketClient socket;
    private volatile bool connected;

    public ConnectionWatcher(IDeviceWatcher deviceWatcher, IRemoteSession session, IClientConfig config, ICredentialsValidator credentials)
        : this(deviceWatcher, session, config, credentials, new SocketIoFactory())
    {
    }

    public ConnectionWatcher(IDeviceWatcher deviceWatcher, IRemoteSession session, IClientConfig config, ICredentialsValidator credentials, ISocketFactory socketFactory)
    {
        this.deviceWatcher = deviceWatcher;
        this.session = session;
        this.config = config;
        this.credentials = credentials;
        this.socketFactory = socketFactory;
    }

    public IObservable<PairingState> ClientState => state.AsObservable();

    public event EventHandler Connected;
    public event EventHandler<Exception> Error;
    public event EventHandler Disconnected;

    public bool IsConnected => connected;

    /// <summary>
    /// Connects, once, to RemoteUrl or, when it is blank, to the first address the device watcher
    /// finds; the device settings name this client when it pairs.
    /// </summary>
    public void Start(DeviceInfoProvider device)
    {
        lock (gate)
        {
            if (deviceInfo != null) return;
            deviceInfo = device;
        }
        var addresses = string.IsNullOrWhiteSpace(config.RemoteUrl)
            ? deviceWatcher.Watch().Select(message => message.Payload)
            : Observable.Return(config.RemoteUrl);
        discovery.Disposable = addresses
            .Where(address => !string.IsNullOrWhiteSpace(address))
            .Take(1)
            .Subscribe(Connect, e => "Looking for the remote server failed".LogError(e));
    }

    private void Connect(string address)
    {
        try
        {
            // An address may be "host:port" or a URL.
            var url = address.Contains("://") ? address.Trim() : "http://" + address.Trim();
            // A found server becomes the remote that packages are downloaded from.
            if (string.IsNullOrWhiteSpace(config.RemoteUrl)) session.UpdateRemoteUrl(url);
            ("Connecting to the remote server " + url).LogInfo();
            var client = socketFactory.CreateSocket(url, new IO.Options
            {
                ForceNew = true,
                AutoConnect = false,
                Timeout = (long)credentials.ConnectionTimeout().TotalMilliseconds
            });
            client.On(Socket.EVENT_CONNECT, () => Queue("Pairing", () => Pair(url)));
            client.On(Socket.EVENT_DISCONNECT, reason => OnDisconnected(reason));
            client.On(Socket.EVENT_CONNECT_ERROR, e => OnError(e));
            client.On(Socket.EVENT_ERROR, e => OnError(e));
            client.OnAck("testPackage", (ack, payload) => Queue("Preparing the test package", () => Prepare(ack, Read<TestPackage>(payload))));
            client.OnAck("lockdown", (ack, payload) => Queue("Lock down", () =>
            {
                var message = Read<LockDownBrowserMsg>(payload);
                message.Ack = answer => ack?.Call(answer);
                return session.ApplyLockDown(message);
            }));
            client.OnAck("secondaryRemote", (ack, payload) => Queue("Secondary remote", () =>
            {
                var message = Read<SecondaryRemoteInfoMsg>(payload);
                message.Ack = answer => ack?.Call(answer);
                return session.ApplySecondaryRemote(message, url);
            }));
            client.OnAck("reset", (ack, payload) => Queue("Reset", () =>
            {
                session.ResetRemoteSession();
                ack?.Call("Remote session reset");
                return Task.CompletedTask;
            }));
            socket = client;
            session.PushStatus(new SocketIoTransport(url, client, new HttpClientProvider(new HttpClient())));
            client.Open();
        }
        catch (Exception e)
        {
            ("Could not connect to the remote server " + address).LogError(e);
        }
    }

    /// <summary>
    /// Sends the PairRequest; once accepted, a package kept from before is uploaded again.
    /// </summary>
    private async Task Pair(string url)
    {
        connected = true;
        Connected?.Invoke(this, EventArgs.Empty);
        state.OnNext(PairingState.Handshaking);
        var kept = (session as RemoteSession)?.GetTestPackage();
        var device = deviceInfo.Config();
        var answer = await Invoke("pair", new PairRequest { deviceId = device.DeviceId, deviceName = device.DeviceName, address = Dns.GetHostName(), testPackageId = kept?.Id });
        if (!(answer.FirstOrDefault() is JObject reply && (bool?)reply["accepted"] == true))
        {
            ("The remote server " + url + " refused to pair").LogInfo();
            state.OnNext(PairingState.UnPaired);
            return;
        }
        config.IsParied = true;
        config.LastPairedDate = DateTime.Now;
        state.OnNext(PairingState.Paired);
        if (kept == null) return;
        state.OnNext(PairingState.Reconciling);
        session.Initialize(true);
        state.OnNext(PairingState.Reconciled);
    }

    /// <summary>
    /// Keeps the package and answers the server with a PrepareResult, or with the error.
    /// </summary>
    private async Task Prepare(IAck ack, TestPackage package)
    {
        state.OnNext(PairingState.Preparing);
        try
        {
            await session.UploadTestPackage(package);
        }
        catch (Exception e)
        {
            ack?.Call("Could not prepare the test package: " + e.Message);
            throw;
        }
        state.OnNext(PairingState.Prepared);
        ack?.Call(new PrepareResult { deviceId = deviceInfo.Config().DeviceId, testPackageId = package.Id });
    }

    /// <summary>
    /// Asks the server whether a test is running; false when not connected or when no answer comes
    /// within the connection timeout (the program's end waits on it).
    /// </summary>
    public async Task<bool> TestIsActive()
    {
        if (!connected) return false;
        var answer = Invoke("testIsActive");
        if (await Task.WhenAny(answer, Task.Delay(credentials.ConnectionTimeout())).ConfigureAwait(false) != answer) return false;
        return bool.TryParse(Convert.ToString(answer.Result.FirstOrDefault()), out var active) && active;
    }

    /// <summary>
    /// Emits with an acknowledgement; the answer arrives on the socket's thread, so the caller
    /// continues on the thread pool.
    /// </summary>
    private async Task<object[]> Invoke(string eventName, params object[] args)
    {
        var response = new SocketIOResponse();
        socket.EmitAck(eventName, response, args);
        var answer = await response.Task.ConfigureAwait(false);
        await Task.Yield();
        return answer;
    }

    private void OnDisconnected(object reason)
    {
        ("Disconnected from the remote server: " + reason).LogInfo();
        connected = false;
        state.OnNext(PairingState.UnPaired);
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    private void OnError(object error)
    {
        var exception = error as Exception ?? new Exception(Convert.ToString(error));
        "Remote server connection error".LogError(exception);
        Error?.Invoke(this, exception);
    }

    private static T Read<T>(object payload) => JsonHelper.FromJson<T>(Convert.ToString(payload));

    /// <summary>
    /// Runs the job after the ones before it, off the socket's thread.
    /// </summary>
    private void Queue(string name, Func<Task> job)
    {
        lock (gate)
            jobs = jobs.ContinueWith(_ => job(), TaskScheduler.Default).Unwrap()
                .ContinueWith(t => { if (t.IsFaulted) (name + " failed").LogError(t.Exception.GetBaseException()); }, TaskScheduler.Default);
    }

    public void Dispose()
    {
        discovery.Dispose();
        connected = false;
        socket?.Close();
    }
}
