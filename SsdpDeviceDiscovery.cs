using Rssdp;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;

internal sealed class SsdpDeviceDiscovery : IDiscoveryStream
{
    public IObservable<DiscoveredSsdpDevice> DiscoverDevices(string searchTerm)
    {
        return ReactiveExtensions.CreateObservable<DiscoveredSsdpDevice>(observer =>
        {
            SsdpDeviceLocator locator;
            try
            {
                locator = new SsdpDeviceLocator();
            }
            catch (Exception ex)
            {
                observer.OnError(ex); // e.g. a malformed SELMENEX_SSDP_ENDPOINT setting
                return Disposable.Empty;
            }
            var cancellation = new CancellationDisposable();
            cancellation.Token.Register(locator.Dispose);
            locator.SearchAsync(searchTerm).ContinueWith(search =>
            {
                locator.Dispose();
                if (cancellation.IsDisposed)
                {
                    return;
                }
                if (search.IsFaulted)
                {
                    observer.OnError(search.Exception.GetBaseException());
                    return;
                }
                foreach (DiscoveredSsdpDevice device in search.Result)
                {
                    if (cancellation.IsDisposed)
                    {
                        return;
                    }
                    observer.OnNext(device);
                }
                observer.OnCompleted();
            }, TaskScheduler.Default);

            // Each subscriber starts its own SSDP search for searchTerm and receives every device that
            // answers within the search wait, then completion (or the error); unsubscribing stops the
            // search and drops its late results.
            return cancellation;
        });
    }
}
