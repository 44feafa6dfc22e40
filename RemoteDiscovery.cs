using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;

/// <summary>
/// The addresses of remote servers: those published on RemoteAddressHub.Messages, and those that
/// answer an SSDP search, repeated while someone watches.
/// </summary>
internal sealed class DeviceWatcher : IDeviceWatcher
{
    public const string SearchTarget = "urn:selmenex:service:remote:1";
    private static readonly TimeSpan SearchPause = TimeSpan.FromSeconds(10);
    private readonly IDiscoveryStream discovery;

    public DeviceWatcher(IDiscoveryStream discovery)
    {
        this.discovery = discovery;
    }

    public IObservable<PipeMessage> Watch()
    {
        var found = discovery.DiscoverDevices(SearchTarget)
            .Select(device => new PipeMessage { Payload = device.DescriptionLocation.GetLeftPart(UriPartial.Authority) })
            .Catch<PipeMessage, Exception>(e =>
            {
                "SSDP search failed".LogError(e);
                return Observable.Empty<PipeMessage>();
            })
            .Concat(Observable.Timer(SearchPause).IgnoreElements().Select(_ => (PipeMessage)null))
            .Repeat();
        return RemoteAddressHub.Messages.Merge(found);
    }

    /// <summary>
    /// No password checks are offered for a named device.
    /// </summary>
    public IObservable<IPasswordCheck> Watch(string name) => Observable.Empty<IPasswordCheck>();
}

/// <summary>
/// This machine's unicast IPv4 addresses, loopback included.
/// </summary>
internal sealed class LocalAddressSource : IUnicastAddressSource
{
    public IEnumerable<UnicastAddress> UnicastAddresses()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
            .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(unicast => new UnicastAddress(unicast.Address.ToString()))
            .ToList();
    }
}
