using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// One unicast address of this machine.
/// </summary>
internal sealed class UnicastAddress
{
    public UnicastAddress(string address)
    {
        Address = address;
    }

    public string Address { get; }
}

internal static class RemoteAddressHub
{
    public static readonly Subject<PipeMessage> Messages = new Subject<PipeMessage>();

    /// <summary>
    /// Starts the watcher and gives its connection state now and after each connect or disconnect.
    /// </summary>
    public static IObservable<ConnectionState> WatchConnection(ConnectionWatcher watcher, IDeviceWatcher deviceWatcher, IRemoteSettingsProvider settings, IRemoteSession session, DeviceInfoProvider deviceInfo)
    {
        return Observable.Create<ConnectionState>(observer =>
        {
            EventHandler changed = (sender, e) => observer.OnNext(new ConnectionState(watcher));
            watcher.Connected += changed;
            watcher.Disconnected += changed;
            observer.OnNext(new ConnectionState(watcher));
            watcher.Start(deviceInfo);
            return Disposable.Create(() =>
            {
                watcher.Connected -= changed;
                watcher.Disconnected -= changed;
            });
        });
    }

    /// <summary>
    /// The addresses in the text that name another machine: a line whose host ("host",
    /// "host:port" or the host of a URL) is localhost or one of this machine's addresses is dropped.
    /// </summary>
    public static IEnumerable<string> ResolveLines(string text, IUnicastAddressSource source)
    {
        var own = new HashSet<string>(source.UnicastAddresses().Select(a => a.Address), StringComparer.OrdinalIgnoreCase) { "localhost" };
        return SplitLines(text)
            .Where(line => !own.Contains(Uri.TryCreate(line.Contains("://") ? line : "http://" + line, UriKind.Absolute, out var uri) ? uri.Host : line))
            .ToList();
    }

    /// <summary>
    /// The entries of an address list separated by newlines, commas, semicolons or whitespace.
    /// </summary>
    public static IEnumerable<string> SplitLines(string text)
    {
        return text.Split(new[] { '\r', '\n', ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
