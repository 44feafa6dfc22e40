using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces;
using Xunit;

[Collection("Static state")]
public class PageApiTests : DataFolderTest
{

    [Fact]
    public async Task SystemInfoAnswersAndKeepsTheVersionAsTheHostCallsIt()
    {
        var settings = new AppConfigRepository();
        var flag = new LockFlag();
        IApiHandler api = new AppSettingsService(settings, new AssemblyVersionInfo(), new PackageDownloader(null, new DeviceInfoProvider(settings)), flag);

        Assert.Equal("systemInfo", api.GetApiName());
        Assert.Contains(typeof(AppSettingsService).Assembly.GetName().Version.ToString(), await api.InvokeApiAsync("getAppVersionInfo", null));
        Assert.Contains("\"DeviceId\":\"" + settings.GetResult().DeviceId + "\"", await api.InvokeApiAsync("getDeviceLinksStatus", null));

        var hash = new string('a', 40);
        await api.InvokeApiAsync("setDeviceLinksStatus", "{\"versionNumber\":\" 1.2.3.4 \",\"releaseHash\":\"" + hash + "\"}");
        var saved = JsonHelper.FromJson<AppConfig>(File.ReadAllText(settings.FilePath));
        Assert.Equal("1.2.3.4", saved.VersionNumber);
        Assert.Equal(hash, saved.ReleaseHash);

        Assert.Contains("'1.2.3' is invalid", (await Assert.ThrowsAsync<Exception>(() => api.InvokeApiAsync("setDeviceLinksStatus", "{\"versionNumber\":\"1.2.3\"}"))).Message);
        Assert.Contains("release hash", (await Assert.ThrowsAsync<Exception>(() => api.InvokeApiAsync("setDeviceLinksStatus", "{\"versionNumber\":\"1.2.3.4\",\"releaseHash\":\"abc\"}"))).Message);
        Assert.Equal("1.2.3.4", JsonHelper.FromJson<AppConfig>(File.ReadAllText(settings.FilePath)).VersionNumber);

        Assert.False(api.HasApi("noSuchEntry"));
        await Assert.ThrowsAsync<Exception>(() => api.InvokeApiAsync("noSuchEntry", null));
    }

    [Fact]
    public async Task KioskModeIsTheFlagThatLockdownSets()
    {
        var settings = new AppConfigRepository();
        var flag = new LockFlag();
        IApiHandler api = new AppSettingsService(settings, new AssemblyVersionInfo(), new PackageDownloader(null, new DeviceInfoProvider(settings)), flag);

        Assert.Equal("{\"Value\":true}", await api.InvokeApiAsync("setKioskMode", "true"));
        Assert.True(flag.GetCurrent().Value);
        Assert.Equal("{\"Value\":false}", await api.InvokeApiAsync("setKioskMode", "false"));
        flag.SetValue(new BoolValue(true));
        Assert.Equal("{\"Value\":true}", await api.InvokeApiAsync("setKioskMode", "not a flag"));
    }

    [Fact]
    public async Task BatteryChangeReachesThePageAsOnChange()
    {
        var level = 0.5f;
        var monitor = new PowerStatusMonitor(() => new BatteryStatus(true, level, null), TimeSpan.FromHours(1));
        var host = new ChromeHost(new NoBrowser());
        var page = new BrowserHost(host);
        host.RegisterApi(page);
        var callback = new PageCallback();
        page.SubscribeToEvents(callback);
        var feed = new BatteryStatusFeed(monitor);
        host.RegisterHandler(feed);

        Assert.Contains("\"Level\":0.5", await ((IApiHandler)feed).InvokeApiAsync("GetCurrent", null));
        monitor.Poll();
        monitor.Poll();
        Assert.Empty(callback.Calls);
        level = 0.4f;
        monitor.Poll();

        var call = Assert.Single(callback.Calls);
        Assert.Equal("OnBatterStateChanged", call[0]);
        Assert.Equal("OnChange", call[1]);
        Assert.Contains("\"Level\":0.4", (string)call[2]);
    }

    [Fact]
    public async Task ObserveApiCompletesWithTheReplyThatFollowsItsText()
    {
        var reply = new ChromeHost(new NoBrowser()).ObserveApi("getLatest()");

        Assert.Equal("reply to getLatest()", await reply.Timeout(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task PageRequestIsAnsweredOnTheExceptionCallbackWhenRoutingFails()
    {
        // The API pattern is a hidden string, so here every name ends in the host's error.
        var page = new BrowserHost(new ChromeHost(new NoBrowser()));
        var answer = new PageCallback();
        var failure = new PageCallback();

        page.HandleBrowserRequest("systemInfo.getAppVersionInfo", null, answer, failure);

        Assert.Contains("systemInfo.getAppVersionInfo", (string)(await failure.First.Task)[0]);
        Assert.Empty(answer.Calls);
    }
}
