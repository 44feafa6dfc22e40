using Rssdp;
using System;
using System.Reactive.Disposables;

internal sealed class SsdpDeviceDiscovery : IDiscoveryStream
{
    public IObservable<DiscoveredSsdpDevice> DiscoverDevices(string searchTerm)
    {
        return ReactiveExtensions.CreateObservable<DiscoveredSsdpDevice>(observer =>
        {

            // Subscribers receive no devices, and unsubscribing has nothing to release.
            return Disposable.Empty;
        });
    }
}
