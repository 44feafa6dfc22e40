using System;
using System.Threading.Tasks;
using Rssdp;

internal interface IDiscoveryProvider
{
    IHandshake GetHandshake();
}

/// <summary>
/// One pairing handshake: check IsAccepted before using the payload, then call Complete.
/// </summary>
internal interface IHandshake
{
    bool IsAccepted();
    object GetPayload();
    void Complete();
}

public interface IDeviceInfo
{
    string GetDeviceName();
    string GetDeviceId();
    string GetDeviceModel();
    string GetDeviceVersion();
    string GetDeviceSerial();
}

internal interface IRemoteCheck
{
    Task<bool> CheckRemoteAsync(string url);
}

internal interface IDeviceEvents
{
    IObservable<PipeMessage> GetEvents();
    /// <summary>
    /// Events are filtered to one device id.
    /// </summary>
    IObservable<IRemoteCheck> GetEventsFor(string id);
}

internal interface IDeviceStream
{
    IObservable<IRemoteCheck> ObserveChecks(string id);
}

internal interface IDiscoveryStream
{
    /// <summary>
    /// This streams the SSDP devices that answer the given search target.
    /// </summary>
    IObservable<DiscoveredSsdpDevice> DiscoverDevices(string searchTarget);
}

internal interface IPairingEvent
{
    void Raise();
}

internal interface IPairingEvents
{
    void AddPairingHandler(EventHandler<IPairingEvent> handler);
    void RemovePairingHandler(EventHandler<IPairingEvent> handler);
}

/// <summary>
/// Pairing lifecycle stages; the explicit values make the numbers stable if they are stored or
/// sent.
/// </summary>
internal enum ServiceState
{
    Discovery = 0,
    Handshaking = 1,
    UnPaired = 2,
    Paired = 3,
    Preparing = 4,
    Prepared = 5,
    Reconciling = 6,
    Reconciled = 7
}
