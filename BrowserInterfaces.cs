using System;
using System.Threading.Tasks;
using CefSharp;
using SelmeNex.Domain.Interfaces;

internal interface IBrowserWindow
{
    /// <summary>
    /// Registers the page's object on the browser.
    /// </summary>
    void RegisterHost(IBrowserHost host);
    void SetFlag(bool flag);
    void SendText(string text);
    void SetValue(string value);
    /// <summary>
    /// This observes the values pushed with SetValue.
    /// </summary>
    IObservable<string> GetValues();
    IObservable<string> MessageStream();
    System.Windows.Forms.Control BrowserControl();
    void Reload();
    IObservable<bool> ObserveState();
}

internal interface IBrowserFactory
{
    /// <summary>
    /// requestHandler is passed to CefSharp to intercept the browser's requests.
    /// </summary>
    IBrowserWindow CreateBrowser(string url, string title, IRequestHandler requestHandler);
}

public interface IApiHost
{
    void RegisterApi(IBrowserBridge api);
    void RegisterHandler(IApiHandler handler);
    /// <summary>
    /// Arguments and results are JSON strings, routed by API name to a registered handler.
    /// </summary>
    Task<string> CallApiAsync(string name, string json);
    void AddEventHandler(EventHandler handler);
    void RemoveEventHandler(EventHandler handler);
    /// <summary>
    /// Runs the delegate through the host, as IDelegateInvoker does.
    /// </summary>
    object InvokeDelegate(Delegate method);
    void SetEnabled(bool enabled);
    /// <summary>
    /// Streams the output of one named API; ObserveEvents streams all events.
    /// </summary>
    IObservable<string> ObserveApi(string name);
    IObservable<string> ObserveEvents();
}

public interface IApiHostFactory
{
    IApiHost Create(string url, string title);
}

internal partial interface IBatteryMonitor
{
    /// <summary>
    /// Handlers receive each BatteryStatus change; GetBatteryStatus reads the current value.
    /// </summary>
    void AddBatteryHandler(EventHandler<BatteryStatus> handler);
    void RemoveBatteryHandler(EventHandler<BatteryStatus> handler);
    BatteryStatus GetBatteryStatus();
}

public interface IMessageSink
{
    void Receive(BoolValue value);
    BoolValue Receive();
}

internal interface IDelegateInvoker
{
    object InvokeDelegate(Delegate method);
}

internal interface IStringEvents
{
    void AddStringHandler(EventHandler<string> handler);
    void RemoveStringHandler(EventHandler<string> handler);
    KeyboardLayout[] GetLayouts();
    KeyboardLayout GetLayout(string id);
    string GetCurrentLayoutId();
    bool ActivateLayout(string id);
}

internal interface IToggleState
{
    bool IsEnabled();
    void SetEnabled(bool enabled);
    void SetItems(DeviceItem[] items);
    /// <summary>
    /// SetItems and LoadItems both take device items; their difference lies in the implementation.
    /// </summary>
    void LoadItems(DeviceItem[] items);
}

/// <summary>
/// Hands an API's event to the page: api and eventName name it, argsJson carries its arguments.
/// </summary>
public interface IBrowserBridge
{
    void Publish(string api, string eventName, string argsJson);
}

/// <summary>
/// The page's side of the host: what the page calls (IBrowserHost) and what it is told (IBrowserBridge).
/// </summary>
internal interface IHostBridge { }

internal interface IBrowserEvents { }

/// <summary>
/// Configure gives the device identity that a download request carries.
/// </summary>
internal interface IDownloader
{
    ITestPackageInfo Configure();
}
