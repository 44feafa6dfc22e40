using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using SelmeNex.Domain.Interfaces;
using SelmeNex.Domain.Interfaces.Remote;
using StructureMap;
using Xunit;

/// <summary>
/// The stand-in remote server (stubs/remote-server) on free 127.0.0.1 ports, with SSDP, an HTML
/// answer to log entries and a running test.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process node;
    private readonly List<string> lines = new List<string>();

    public StandInServer()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "remote-server"))) dir = Path.GetDirectoryName(dir);
        dir = Path.Combine(dir, "stubs", "remote-server");
        if (!Directory.Exists(Path.Combine(dir, "node_modules")))
            Process.Start(new ProcessStartInfo("npm", "install") { WorkingDirectory = dir, UseShellExecute = false }).WaitForExit();
        int ssdpPort;
        using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) ssdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        SsdpEndpoint = "127.0.0.1:" + ssdpPort;
        node = Process.Start(new ProcessStartInfo("node", "server.js --port 0 --ssdp-port " + ssdpPort + " --html-log --test-active")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
        node.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        node.BeginOutputReadLine();
        WaitFor(0, "listening ssdp");
        WaitFor(0, "listening http");
        Url = Regex.Match(Output, @"on (http://127\.0\.0\.1:\d+)/").Groups[1].Value;
    }

    public string Url { get; }

    public string SsdpEndpoint { get; }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public int Count { get { lock (lines) return lines.Count; } }

    /// <summary>
    /// Waits for a line printed after the first <paramref name="from"/> lines.
    /// </summary>
    public void WaitFor(int from, string text)
    {
        for (var i = 0; i < 300; i++, Thread.Sleep(100))
            lock (lines)
                if (lines.Skip(from).Any(line => line.Contains(text))) return;
        Assert.Fail("The server did not print " + text + ":\n" + Output);
    }

    public void Dispose() => node.Kill();
}

[CollectionDefinition("Remote", DisableParallelization = true)]
public class RemoteCollection : ICollectionFixture<StandInServer> { }

/// <summary>
/// Settings in a fresh data folder; the package files under CommonApplicationData are removed
/// before and after each test.
/// </summary>
public abstract class DataFolderTest : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "selmenex-" + Guid.NewGuid().ToString("N"));
    private readonly string appFolder = ConfigRepositoryBase<AppConfig, IDeviceSettingsReadOnly>.DataFolder;
    private readonly string remoteFolder = ConfigRepositoryBase<RemoteClientConfig, IRemoteConfig>.DataFolder;

    protected DataFolderTest()
    {
        ConfigRepositoryBase<RemoteClientConfig, IRemoteConfig>.DataFolder = data;
        ConfigRepositoryBase<AppConfig, IDeviceSettingsReadOnly>.DataFolder = data;
        Clean();
    }

    internal static Container NewContainer(string remoteUrl)
    {
        var container = new Container(new ServiceRegistry());
        container.GetInstance<StateStore>().Subscribe(c => c.RemoteUrl = remoteUrl);
        return container;
    }

    internal static TestPackage Package(string url, string id = "pkg-1") => new TestPackage(id, url, "", "http://127.0.0.1/", false, null);

    /// <summary>
    /// A kept package "pkg-2" whose metadata points at the given URL.
    /// </summary>
    internal static void Keep(string zip, string metadata, string url)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        File.WriteAllText(zip, "PK");
        File.WriteAllText(metadata, JsonHelper.ToJson(Package(url, "pkg-2")));
    }

    private static void Clean()
    {
        DirectoryHelper.DeleteDirectory(RemoteSession.GetRootDirectory());
        DirectoryHelper.DeleteDirectory(TestPackageManager.GetDataRoot());
    }

    public void Dispose()
    {
        ConfigRepositoryBase<AppConfig, IDeviceSettingsReadOnly>.DataFolder = appFolder;
        ConfigRepositoryBase<RemoteClientConfig, IRemoteConfig>.DataFolder = remoteFolder;
        Clean();
        DirectoryHelper.DeleteDirectory(data);
    }
}

[Collection("Remote")]
public class RemoteClientTests : DataFolderTest
{
    private readonly StandInServer server;

    public RemoteClientTests(StandInServer server)
    {
        this.server = server;
    }

    /// <summary>
    /// The kept package's metadata names a server path: the package path itself is read in place
    /// only with a drive colon (Windows).
    /// </summary>
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void Start_PairsTakesThePackageAndRunsTheServersCommands_AtRemoteUrlOrFoundBySsdp_ReconcilingAKeptPackage(bool discovered, bool kept)
    {
        if (kept) Keep(RemoteSession.GetPackagePath(), RemoteSession.GetPackageMetadataPath(), "/packages/test_package.zip");
        Environment.SetEnvironmentVariable("SELMENEX_SSDP_ENDPOINT", server.SsdpEndpoint);
        var from = server.Count;
        var states = new ConcurrentQueue<PairingState>();
        var published = new ConcurrentQueue<string>();
        using (var container = NewContainer(discovered ? null : server.Url))
        using (RemoteAddressHub.Messages.Subscribe(m => published.Enqueue(m.Payload)))
        using (var coordinator = container.GetInstance<ConnectionCoordinator>())
        using (coordinator.RemoteClientState.Subscribe(states.Enqueue))
        {
            coordinator.Start();
            Assert.False(coordinator.RemoteClient.IsConnected);

            server.WaitFor(from, "ack secondaryRemote");
            var reconciled = kept ? new[] { PairingState.Reconciling, PairingState.Reconciled } : new PairingState[0];
            Assert.Equal(new[] { PairingState.Discovery, PairingState.Handshaking, PairingState.Paired }.Concat(reconciled).Concat(new[] { PairingState.Preparing, PairingState.Prepared }).ToArray(), states.ToArray());
            server.WaitFor(from, "\"testPackageId\":" + (kept ? "\"pkg-2\"" : "null") + "} -> accepted: true");
            Assert.True(coordinator.RemoteClient.IsConnected);
            Assert.True(coordinator.RemoteClient.TestIsActive().Result);
            var config = container.GetInstance<StateStore>().Config();
            Assert.True(config.IsParied);
            Assert.Equal(server.Url, config.RemoteUrl);
            var package = container.GetInstance<RemoteSession>().GetTestPackage();
            Assert.Equal("pkg-1", package.Id);
            Assert.Equal(RemoteSession.GetPackagePath(), package.TestPackageUrl);
            Assert.Equal("PK", new string(File.ReadAllText(RemoteSession.GetPackagePath()).Take(2).ToArray()));
            server.WaitFor(from, "ack testPackage [{\"deviceId\":\"" + container.GetInstance<DeviceInfoProvider>().Config().DeviceId + "\",\"testPackageId\":\"pkg-1\"}]");
            server.WaitFor(from, "ack lockdown [\"Lock down browser set to False\"]");
            Assert.True(container.GetInstance<IObservableValue>().GetCurrent().Value);
            Assert.Contains("127.0.0.1", published);
        }
    }

    [Fact]
    public void SocketIoTransport_ReturnsAcks_AnswersEvents_AndPostsTooltipMessagesOverHttp()
    {
        var from = server.Count;
        // On WebSocket from the start, no call is lost while the transport is upgraded.
        var socket = new SocketIoFactory().CreateSocket(server.Url, new IO.Options { ForceNew = true, AutoConnect = false, Transports = System.Collections.Immutable.ImmutableList.Create("websocket") });
        using (var transport = new SocketIoTransport(server.Url, socket, new HttpClientProvider(new HttpClient())))
        {
            var package = transport.Observe("testPackage").FirstAsync().ToTask();
            var connected = new ManualResetEventSlim();
            socket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () => connected.Set());
            socket.Open();
            // As the watcher does, the first call waits for the connection.
            Assert.True(connected.Wait(10000));

            var paired = transport.InvokeAsync("pair", new PairRequest { deviceId = "d-7" });
            Assert.True(paired.Wait(10000) && package.Wait(10000));
            Assert.True((bool)((JObject)paired.Result.Single())["accepted"]);
            Assert.Equal("testPackage", package.Result.GetEventName());
            package.Result.Reply(new object[] { new PrepareResult { deviceId = "d-7", testPackageId = "pkg-1" } });
            server.WaitFor(from, "ack testPackage [{\"deviceId\":\"d-7\",\"testPackageId\":\"pkg-1\"}]");

            var logged = transport.InvokeAsync("msg", new Msg { action = LabelCatalog.GetTooltip(), data = new { line = "x" } }).Result;
            Assert.StartsWith("Could not connect to cronus", Assert.IsType<TruncatedString>(logged.Single()).Value);
            server.WaitFor(from, "POST /api/v1/log/entries body: {\"line\":\"x\"}");
        }
    }
}
