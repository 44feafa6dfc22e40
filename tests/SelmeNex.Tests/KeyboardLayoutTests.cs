using System;
using System.Linq;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces;
using Xunit;

public class KeyboardLayoutTests
{
    /// <summary>
    /// The catalog reads the layouts through user32, which only Windows has; this one stands in for
    /// it behind the same interface.
    /// </summary>
    private sealed class Layouts : IStringEvents
    {
        public EventHandler<string> Changed;
        public string Activated;
        public void AddStringHandler(EventHandler<string> handler) => Changed += handler;
        public void RemoveStringHandler(EventHandler<string> handler) => Changed -= handler;
        public KeyboardLayout[] GetLayouts() => new[] { new KeyboardLayout("00000409", "US", "English") };
        public KeyboardLayout GetLayout(string id) => GetLayouts().Single(l => l.Id == id);
        public string GetCurrentLayoutId() => "00000409";
        public bool ActivateLayout(string id) { Activated = id; return id == "00000409"; }
    }

    [Fact]
    public async Task FeedAnswersFromTheCatalogAndReportsChanges_CatalogNeedsUser32()
    {
        var layouts = new Layouts();
        var host = new ChromeHost(new NoBrowser());
        var page = new BrowserHost(host);
        host.RegisterApi(page);
        var callback = new PageCallback();
        page.SubscribeToEvents(callback);
        IApiHandler feed = new KeyboardLayoutFeed(host, layouts);
        host.RegisterHandler(feed);

        Assert.Contains("\"Code\":\"US\"", await feed.InvokeApiAsync("GetCurrent", null));
        Assert.Contains("\"EnglishName\":\"English\"", await feed.InvokeApiAsync("Get", "\"00000409\""));
        Assert.Equal("\"00000409\"", await feed.InvokeApiAsync("GetCurrentRaw", null));
        Assert.Equal("true", await feed.InvokeApiAsync("Exists", "\"00000409\""));
        Assert.Equal("false", await feed.InvokeApiAsync("Exists", "\"00000407\""));
        Assert.Equal("00000407", layouts.Activated);

        layouts.Changed(layouts, "00000407");
        Assert.Contains("00000407", (string)Assert.Single(callback.Calls)[2]);
    }
}
