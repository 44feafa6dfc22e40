using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;

/// <summary>
/// A browser window with no control: ChromeHost then runs delegates on the caller's thread. Its
/// page answers each sent text at once on a hot stream.
/// </summary>
internal sealed class NoBrowser : IBrowserWindow
{
    private readonly Subject<string> messages = new Subject<string>();
    public void RegisterHost(IBrowserHost host) { }
    public void SetFlag(bool flag) { }
    public void SendText(string text) => messages.OnNext("reply to " + text);
    public void SetValue(string value) { }
    public IObservable<string> GetValues() => Observable.Empty<string>();
    public IObservable<string> MessageStream() => messages;
    public Control BrowserControl() => null;
    public void Reload() { }
    public IObservable<bool> ObserveState() => Observable.Empty<bool>();
}

/// <summary>
/// The page's callback: keeps what it is called with.
/// </summary>
internal sealed class PageCallback : IJavascriptCallback
{
    public readonly List<object[]> Calls = new List<object[]>();
    public readonly TaskCompletionSource<object[]> First = new TaskCompletionSource<object[]>();
    public bool CanExecute => true;

    public Task ExecuteAsync(params object[] parms)
    {
        lock (Calls)
            Calls.Add(parms);
        First.TrySetResult(parms);
        return Task.CompletedTask;
    }

    public void Dispose() { }
}
