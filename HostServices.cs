using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces;

/// <summary>
/// The version of this program, from its assembly.
/// </summary>
internal sealed class AssemblyVersionInfo : IVersionInfo
{
    private static readonly Assembly Program = typeof(AssemblyVersionInfo).Assembly;

    public string GetVersion() => Program.GetName().Version.ToString();

    public string GetBuild() => Program.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? GetVersion();
}

/// <summary>
/// Reads the battery from Windows' power status every few seconds and reports each change.
/// </summary>
internal sealed class PowerStatusMonitor : IBatteryMonitor, IDisposable
{
    private readonly Func<BatteryStatus> read;
    private readonly System.Threading.Timer timer;
    private EventHandler<BatteryStatus> changed;
    private BatteryStatus last;

    public PowerStatusMonitor() : this(ReadPowerStatus, TimeSpan.FromSeconds(5))
    {
    }

    public PowerStatusMonitor(Func<BatteryStatus> read, TimeSpan interval)
    {
        this.read = read;
        timer = new System.Threading.Timer(_ => Poll(), null, interval, interval);
    }

    public void AddBatteryHandler(EventHandler<BatteryStatus> handler) => changed += handler;

    public void RemoveBatteryHandler(EventHandler<BatteryStatus> handler) => changed -= handler;

    public void AddStatusChanged(EventHandler<BatteryStatus> handler) => AddBatteryHandler(handler);

    public void RemoveStatusChanged(EventHandler<BatteryStatus> handler) => RemoveBatteryHandler(handler);

    public BatteryStatus GetBatteryStatus() => read();

    /// <summary>
    /// A change of any field is reported; the first reading only sets the start.
    /// </summary>
    internal void Poll()
    {
        var current = read();
        var previous = Interlocked.Exchange(ref last, current);
        if (previous != null && (previous.IsCharging != current.IsCharging || previous.Level != current.Level || previous.TimeLeft != current.TimeLeft))
            changed?.Invoke(this, current);
    }

    /// <summary>
    /// Unknown values are left unset; where the power status is not implemented (Mono), all are.
    /// </summary>
    private static BatteryStatus ReadPowerStatus()
    {
        try
        {
            var status = SystemInformation.PowerStatus;
            bool? charging = status.PowerLineStatus == PowerLineStatus.Unknown ? (bool?)null : status.PowerLineStatus == PowerLineStatus.Online;
            float? level = status.BatteryLifePercent > 1 ? (float?)null : status.BatteryLifePercent;
            int? timeLeft = status.BatteryLifeRemaining < 0 ? (int?)null : status.BatteryLifeRemaining;
            return new BatteryStatus(charging, level, timeLeft);
        }
        catch (NotImplementedException)
        {
            return new BatteryStatus(null, null, null);
        }
    }

    public void Dispose() => timer.Dispose();
}

/// <summary>
/// The proxy credentials: those applied last, else the user's own network credentials.
/// </summary>
internal sealed class ProxyCredentials : ICredentialsValidator
{
    private ICredentials credentials;

    public void ApplyCredentials(ICredentials value) => credentials = value;

    public Task<ICredentials> GetCredentialsAsync() => Task.FromResult(credentials ?? CredentialCache.DefaultNetworkCredentials);

    public Task<bool> CanHandleChallenge(string challenge) => Task.FromResult(challenge != null && (challenge.StartsWith("Basic", StringComparison.OrdinalIgnoreCase) || challenge.StartsWith("NTLM", StringComparison.OrdinalIgnoreCase)));

    public Task<bool> CanHandleStatus(HttpStatusCode statusCode) => Task.FromResult(statusCode == HttpStatusCode.ProxyAuthenticationRequired);

    public TimeSpan ConnectionTimeout() => TimeSpan.FromSeconds(10);
}

/// <summary>
/// One HttpClient for the whole program.
/// </summary>
internal sealed class HttpClientProvider : IHttpClientProvider
{
    private readonly HttpClient client;

    public HttpClientProvider(HttpClient client)
    {
        this.client = client;
    }

    public HttpClient GetHttpClient() => client;

    public HttpClient GetClient() => client;
}

/// <summary>
/// Downloads test packages over HTTP, one at a time being counted as busy.
/// </summary>
internal sealed class PackageDownloader : IPackageDownloader, IDownloader
{
    private readonly HttpClient client;
    private readonly DeviceInfoProvider deviceInfo;
    private int running;

    public PackageDownloader(HttpClient client, DeviceInfoProvider deviceInfo)
    {
        this.client = client;
        this.deviceInfo = deviceInfo;
    }

    public ITestPackageInfo Configure() => (ITestPackageInfo)deviceInfo.Config();

    public void Download(DownloadRequest source) => Download(source.Url, source.Path, null, CancellationToken.None).Wait();

    public async Task Download(string url, string path, Action<float> progress, CancellationToken cancellationToken, DownloadOptions options)
    {
        Interlocked.Increment(ref running);
        try
        {
            await HttpDownloadExtensions.DownloadFileAsync(client, url, path, progress, cancellationToken, options);
        }
        finally
        {
            Interlocked.Decrement(ref running);
        }
    }

    public async Task<string> Download(string url, string path, Action<float> progress, CancellationToken cancellationToken)
    {
        await Download(url, path, progress, cancellationToken, null);
        return path;
    }

    public bool IsBusy() => running > 0;
}
