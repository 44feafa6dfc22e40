/*
 * Wires a connection watcher, the address hub's connection stream and the remote session together,
 * and exposes the pairing state they report. Start builds the watcher and subscribes to its
 * client-state stream through a SerialDisposable. Each time the hub reports a new connection
 * state, Start stores it in RemoteClient and resubscribes. Every object it creates goes into one
 * list, so Dispose can tear everything down together. PublishLines resolves text into lines and
 * pushes each one to the hub's message subject.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive;
using Newtonsoft.Json;
using NLog.Layouts;

internal sealed class ConnectionCoordinator : IDisposable, ISocketCloser
{
    private readonly IDeviceWatcher _deviceWatcher;
    private readonly IRemoteSession _session;
    private readonly DeviceInfoProvider _deviceInfo;
    private readonly IRemoteSettingsProvider _appConfiguration;
    private readonly IUnicastAddressSource _packageSource;
    private readonly ICredentialsValidator _credentialsValidator;
    private readonly List<IDisposable> _disposables = new List<IDisposable>();
    /// <summary>
    /// Starts at Discovery, so any subscriber gets a current value at once; RemoteClientState then
    /// drops repeated values.
    /// </summary>
    private readonly BehaviorSubject<PairingState> _remoteClientState = new BehaviorSubject<PairingState>(PairingState.Discovery);

    public ConnectionCoordinator(IDeviceWatcher deviceWatcher, IRemoteSettingsProvider appConfiguration, IRemoteSession session, DeviceInfoProvider deviceInfo, IUnicastAddressSource packageSource, ICredentialsValidator credentialsValidator)
    {
        _deviceWatcher = deviceWatcher;
        _session = session;
        _deviceInfo = deviceInfo;
        _appConfiguration = appConfiguration;
        _packageSource = packageSource;
        _credentialsValidator = credentialsValidator;
    }
    
    public ConnectionState RemoteClient { get; private set; }

    public IObservable<PairingState> RemoteClientState => _remoteClientState.DistinctUntilChanged();

    public void Start()
    {
        // A non-empty list means Start has already run, so it does nothing; Dispose clears the
        // list, which lets Start build everything again.
        if (_disposables.Count > 0) return;
        
        var watcher = new ConnectionWatcher(_deviceWatcher, _session, _appConfiguration.Config(), _credentialsValidator)
            .AddToCollection(_disposables);
        var remoteClientStateHandler = new SerialDisposable().AddToCollection(_disposables);
        // Each new connection state swaps the state subscription; setting the handler disposes
        // the old one, and only the handler is kept in _disposables.
        Action refresh = () =>
        {
            remoteClientStateHandler.Disposable = watcher.ClientState
                .Subscribe(e => _remoteClientState.OnNext(e));
        };
        refresh();

        RemoteAddressHub.WatchConnection(watcher, _deviceWatcher, _appConfiguration, _session, _deviceInfo)
            .Subscribe(state =>
            {
                RemoteClient = state;
                refresh();
            })
            .AddToCollection(_disposables);

        var config = _appConfiguration.Config();
        // The secondary remote URL is pushed to the session only when it is set, after all
        // subscriptions exist.
        if (string.IsNullOrWhiteSpace(config.SecondaryRemoteUrl) == false) _session.PublishOutputLines(config.SecondaryRemoteUrl);
    }

    public void PublishLines(string text)
    {
        foreach (var line in RemoteAddressHub.ResolveLines(text, _packageSource))
        {
            RemoteAddressHub.Messages.OnNext(new PipeMessage { Payload = line });
        }
    }

    public void Dispose()
    {
        // Disposes every collected item, including the watcher, the state handler and the hub
        // subscription; the list is then cleared so a later Start is not blocked.
        new CompositeDisposable(_disposables).Dispose();
        _disposables.Clear();
    }
}
