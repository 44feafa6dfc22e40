using StructureMap;
using System;
using System.Reactive.Disposables;

/// <summary>
/// Registers the remote host services, all as single shared instances.
/// </summary>
internal sealed class ServiceRegistry : ContainerRegistry
{
    public ServiceRegistry()
    {
        // Registers into itself at construction, so the container sees these mappings without a
        // separate Configure call.
        Configure(this);
    }

    public override string GetName()
    {
        return "host";
    }

    public override void Configure(IRegistry registry)
    {
        registry.For<IStoppable>()
            .Use<StoppableService>()
            .Singleton();

        registry.For<IApiHostFactory>()
            .Use<ApiHostFactory>()
            .Singleton();

        registry.For<CefSharp.IRequestHandler>()
            .Use<RequestHeaderHandler>()
            .Singleton();

        registry.For<IBrowserFactory>()
            .Use<BrowserFactory>()
            .Singleton();

        // The settings, the shared flag and what the page and the remote client run on.
        registry.For<AppConfigRepository>().Singleton();
        registry.For<IConfigMarker>().Use(c => c.GetInstance<AppConfigRepository>());
        registry.For<DeviceInfoProvider>().Singleton();
        registry.For<StateStore>().Singleton();
        registry.For<IRemoteSettingsProvider>().Use(c => c.GetInstance<StateStore>());
        registry.For<LockFlag>().Singleton();
        registry.For<IMessageSink>().Use(c => c.GetInstance<LockFlag>());
        registry.For<IObservableValue>().Use(c => c.GetInstance<LockFlag>());
        registry.For<SettingNotifier>().Singleton();
        registry.For<IStringSetting>().Use(c => c.GetInstance<SettingNotifier>());
        registry.For<IVersionInfo>().Use<AssemblyVersionInfo>().Singleton();
        registry.For<IBatteryMonitor>().Use<PowerStatusMonitor>().SelectConstructor(() => new PowerStatusMonitor()).Singleton();
        registry.For<ICredentialsValidator>().Use<ProxyCredentials>().Singleton();
        registry.For<IUrlResolver>().Use<DirectoryHasher>().Singleton();
        registry.For<System.Net.Http.HttpClient>().Use(c => new System.Net.Http.HttpClient()).Singleton();
        registry.For<IHttpClientProvider>().Use<HttpClientProvider>().Singleton();
        registry.For<PackageDownloader>().Singleton();
        registry.For<IPackageDownloader>().Use(c => c.GetInstance<PackageDownloader>());
        registry.For<IDownloader>().Use(c => c.GetInstance<PackageDownloader>());
        registry.For<IProcessStarter>().Use<ProcessProvider>();
        registry.For<RemoteSession>().Singleton();
        registry.For<IRemoteSession>().Use(c => c.GetInstance<RemoteSession>());
        registry.For<ConnectionCoordinator>().Singleton();
        registry.For<IDiscoveryStream>().Use<SsdpDeviceDiscovery>().Singleton();
        registry.For<IDeviceWatcher>().Use<DeviceWatcher>().Singleton();
        registry.For<IUnicastAddressSource>().Use<LocalAddressSource>().Singleton();
    }

    public override IDisposable Bootstrap(IContainer container, bool quiet, bool standalone)
    {
        var service = container.GetInstance<IStoppable>();

        Logger.Info("Initialising remote client");

        // Stop is called at startup, presumably to reset any running state before the client takes
        // over.
        service.Stop();

        // Nothing is held to release, so shutdown does no work here.
        return Disposable.Create(() => { });
    }

    public override void Register(IFormFactory formFactory, IForm form)
    {
    }
}
