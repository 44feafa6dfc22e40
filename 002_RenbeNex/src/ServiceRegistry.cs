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
