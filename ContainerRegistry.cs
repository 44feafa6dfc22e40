/*
 * An abstract StructureMap registry that registers itself as the IContainerHost singleton, so
 * resolving IContainerHost returns the concrete registry instance that built the configuration.
 */
using System;
using StructureMap;

internal abstract class ContainerRegistry : Registry, IContainerHost
{
    public abstract string GetName();
    public abstract void Configure(IRegistry ioC);
    public abstract IDisposable Bootstrap(IContainer container, bool useStandardInput, bool disableKeyboardClipboardMonitoring);
    public abstract void Register(IFormFactory formFactory, IForm form);

    public ContainerRegistry()
    {
        For<IContainerHost>()
            .Use<ContainerRegistry>(() => this)
            .Singleton();
    }
}
