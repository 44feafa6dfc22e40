using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces;
using Xunit;

[Collection("Static state")]
public class WatchdogTests : DataFolderTest
{

    private sealed class FakeRemote : ISocketConnection
    {
        public bool TestActive;
        public event EventHandler Connected;
        public event EventHandler<Exception> Error;
        public event EventHandler Disconnected;
        public bool IsConnected { get; set; }
        public Task<bool> TestIsActive() => Task.FromResult(TestActive);
        public void Dispose() { }
    }

    private sealed class FakeStarter : IProcessStarter
    {
        public readonly List<ProcessStartInfo> Started = new List<ProcessStartInfo>();
        public Process StartProcess(ProcessStartInfo startInfo) { Started.Add(startInfo); return null; }
        public Process CurrentProcess() => new Process();
        public string[] GetCommandLineArgs() => new[] { "SelmeNex.exe", "--url", "http://127.0.0.1/", "--folder", @"C:\My Folder\" };
    }

    private static ConnectionWatchdog Watchdog(ISocketConnection remote, IProcessStarter starter, bool shouldClean)
    {
        var repository = new AppConfigRepository();
        repository.Subscribe(config => config.ShouldClean = shouldClean);
        return new ConnectionWatchdog(remote, new DeviceInfoProvider(repository), starter);
    }

    [Theory]
    [InlineData(false, true, true, true)]
    [InlineData(false, false, false, false)]
    [InlineData(true, false, true, true)]
    [InlineData(true, true, true, false)]
    [InlineData(true, false, false, false)]
    public void CleansOnTheSettingAndWhenConnectedOnlyWithNoTestActive(bool connected, bool testActive, bool setting, bool expected)
    {
        var remote = new FakeRemote { IsConnected = connected, TestActive = testActive };

        Assert.Equal(expected, Watchdog(remote, new FakeStarter(), setting).ShouldClean());
    }

    [Fact]
    public void RelaunchesWithTheSameArgumentsPlusInteractiveAndLaunchesTheServiceHidden()
    {
        var starter = new FakeStarter();
        var watchdog = Watchdog(new FakeRemote(), starter, false);

        watchdog.StartInForegroundMode();
        watchdog.LaunchHidden();

        Assert.Equal(Application.ExecutablePath, starter.Started[0].FileName);
        Assert.Equal(@"--url http://127.0.0.1/ --folder ""C:\My Folder\\"" -i", starter.Started[0].Arguments);
        Assert.Equal("privaLioService.exe", starter.Started[1].FileName);
        Assert.True(starter.Started[1].CreateNoWindow);
        Assert.False(starter.Started[1].UseShellExecute);
    }

    [Fact]
    public void PathDeleterReportsOnlyAFolderItCannotDelete()
    {
        var done = Directory.CreateDirectory(Path.Combine(data, "done")).FullName;
        File.WriteAllText(Path.Combine(done, "a.tmp"), "a");
        var file = Path.Combine(data, "file.tmp");
        File.WriteAllText(file, "f");

        Assert.False(PathDeleter.DeletePaths(new[] { done, file, Path.Combine(data, "missing") }));
        Assert.False(Directory.Exists(done));
        Assert.True(File.Exists(file));

        // As root only the immutable flag stops a delete.
        var locked = Directory.CreateDirectory(Path.Combine(data, "locked")).FullName;
        var kept = Path.Combine(locked, "kept.tmp");
        File.WriteAllText(kept, "k");
        Process.Start("chattr", "+i \"" + kept + "\"").WaitForExit();
        try
        {
            Assert.True(PathDeleter.DeletePaths(new[] { locked }));
            Assert.True(File.Exists(kept));
        }
        finally
        {
            Process.Start("chattr", "-i \"" + kept + "\"").WaitForExit();
        }
    }
}
