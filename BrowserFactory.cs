using System;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;

/// <summary>
/// Makes the main window: a full-screen form hosting the browser at the given address.
/// </summary>
internal sealed class BrowserFactory : IBrowserFactory
{
    public IBrowserWindow CreateBrowser(string url, string title, IRequestHandler requestHandler)
    {
        return new BrowserWindow(url, title, requestHandler);
    }
}

/// <summary>
/// The main window. The page's object is registered on the browser under the name "host".
/// </summary>
internal sealed class BrowserWindow : Form, IBrowserWindow, IForm
{
    private readonly ChromiumWebBrowser browser;
    private readonly Subject<string> values = new Subject<string>();

    public BrowserWindow(string url, string title, IRequestHandler requestHandler)
    {
        Text = title;
        WindowState = FormWindowState.Maximized;
        BackColor = Color.White;
        browser = new ChromiumWebBrowser(url) { Dock = DockStyle.Fill, RequestHandler = requestHandler };
        Controls.Add(browser);
    }

    public void RegisterHost(IBrowserHost host) => browser.RegisterJsObject("host", host);

    public void SetFlag(bool flag) => browser.Enabled = flag;

    /// <summary>
    /// The stand-in browser runs no script, so the text is only logged.
    /// </summary>
    public void SendText(string text) => ("Script for the page: " + text).LogDebug();

    public void SetValue(string value) => values.OnNext(value);

    public IObservable<string> GetValues() => values;

    /// <summary>
    /// What the browser shows after each load.
    /// </summary>
    public IObservable<string> MessageStream()
    {
        return Observable.FromEventPattern(h => browser.TextChanged += h, h => browser.TextChanged -= h).Select(_ => browser.Text);
    }

    public Control BrowserControl() => browser;

    public void Reload() => browser.Reload();

    public IObservable<bool> ObserveState()
    {
        return Observable.FromEventPattern<LoadingStateChangedEventArgs>(h => browser.LoadingStateChanged += h, h => browser.LoadingStateChanged -= h).Select(e => e.EventArgs.IsLoading);
    }
}
