using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

// PLACEHOLDER: written in full by the remote client work.
internal sealed class PathSettings
{
}

internal static class DefaultScheduler
{
    public static readonly Subject<PipeMessage> Messages = new Subject<PipeMessage>();

    public static IObservable<ConnectionState> WatchConnection(ConnectionWatcher watcher, IDeviceWatcher deviceWatcher, IRemoteSettingsProvider settings, IRemoteSession session, DeviceInfoProvider deviceInfo) => throw new NotImplementedException();

    public static IEnumerable<string> ResolveLines(string text, IPackageSource source) => throw new NotImplementedException();

    public static IEnumerable<string> SplitLines(string text) => throw new NotImplementedException();
}
