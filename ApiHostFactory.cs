using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp;
using SelmeNex.Domain.Interfaces;

/// <summary>
/// Opens the main window and joins the page to the program: the page's object, and the systemInfo,
/// battery and keyboard layout APIs.
/// </summary>
internal sealed class ApiHostFactory : IApiHostFactory
{
    private readonly IBrowserFactory browserFactory;
    private readonly IRequestHandler requestHandler;
    private readonly IConfigMarker appConfig;
    private readonly IVersionInfo versionInfo;
    private readonly IDownloader downloader;
    private readonly IMessageSink kioskFlag;
    private readonly IBatteryMonitor batteryMonitor;

    public ApiHostFactory(IBrowserFactory browserFactory, IRequestHandler requestHandler, IConfigMarker appConfig, IVersionInfo versionInfo, IDownloader downloader, IMessageSink kioskFlag, IBatteryMonitor batteryMonitor)
    {
        this.browserFactory = browserFactory;
        this.requestHandler = requestHandler;
        this.appConfig = appConfig;
        this.versionInfo = versionInfo;
        this.downloader = downloader;
        this.kioskFlag = kioskFlag;
        this.batteryMonitor = batteryMonitor;
    }

    public IApiHost Create(string url, string title)
    {
        var host = new ChromeHost(browserFactory.CreateBrowser(url, title, requestHandler));
        var page = new BrowserHost(host);
        host.RegisterApi(page);
        host.RegisterHost(page);
        host.RegisterHandler(new AppSettingsService(appConfig, versionInfo, downloader, kioskFlag));
        host.RegisterHandler(new BatteryStatusFeed(batteryMonitor));
        try
        {
            host.RegisterHandler(new KeyboardLayoutFeed(host, new KeyboardLayoutCatalog()));
        }
        catch (Exception e)
        {
            // The layouts are read through user32, which only Windows has.
            "Keyboard layouts are not available".LogError(e);
        }
        return host;
    }
}

/// <summary>
/// The object that the page calls: requests go to the host's APIs, and the APIs' events go to every
/// callback that the page subscribed.
/// </summary>
internal sealed class BrowserHost : IBrowserHost, IBrowserBridge
{
    private readonly IApiHost host;
    private readonly List<IJavascriptCallback> subscribers = new List<IJavascriptCallback>();

    public BrowserHost(IApiHost host)
    {
        this.host = host;
    }

    public void SubscribeToEvents(IJavascriptCallback callback)
    {
        lock (subscribers)
            subscribers.Add(callback);
    }

    public void HandleBrowserRequest(string target, string json, IJavascriptCallback callback, IJavascriptCallback exceptionCallback)
    {
        host.CallApiAsync(target, json).ContinueWith(task =>
        {
            if (task.IsFaulted)
                exceptionCallback?.ExecuteAsync((task.Exception.InnerException ?? task.Exception).Message);
            else
                callback?.ExecuteAsync(task.Result);
        }, TaskScheduler.Default);
    }

    public void Publish(string api, string eventName, string argsJson)
    {
        IJavascriptCallback[] targets;
        lock (subscribers)
            targets = subscribers.ToArray();
        foreach (var callback in targets)
            if (callback.CanExecute)
                callback.ExecuteAsync(api, eventName, argsJson);
    }
}
