/*
 * Carries out remote commands for the test package and the client settings. A package is taken
 * from a local path or downloaded over HTTP, relative to the configured remote URL, into a
 * Download folder. It is then copied to a fixed zip under the common application data folder, with
 * a JSON metadata file beside it, and GetTestPackage reads both back only when both exist. Other
 * methods save config changes through the provider's ConfigAndSave callback, publish the channel
 * setting, set the lock-down value, or split text into lines pushed to the address hub's message
 * subject.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using System.Threading;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using SelmeNex.Domain.Interfaces.Remote;
using Microsoft.Win32;
using NLog.LayoutRenderers;
using Rssdp;

internal sealed class RemoteSession : IRemoteSession
{
    private readonly IPackageDownloader _packageDownloader;
    private readonly IStringSetting _channelSetting;
    private readonly IClientConfig _appConfig;
    private readonly HttpClient _httpClient;
    private readonly IObservableValue _lockDownState;
    private readonly DeviceInfoProvider _appConfiguration;
    private readonly IRemoteSettingsProvider _appConfigurationHandler;
    
    /// <summary>
    /// A replay buffer of one keeps only the latest status for each new subscriber.
    /// </summary>
    private readonly ReplaySubject<ISocketSubscription> _status = new ReplaySubject<ISocketSubscription>(1);

    public static string GetRootDirectory()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "privaLioRemoteTarget");
    }
    
    public static string GetPackagePath()
    {
        return Path.Combine(GetRootDirectory(), "TestPackage.zip");
    }
    
    public static string GetPackageMetadataPath()
    {
        // Turns "...\TestPackage.zip" into "...\TestPackage.temp.zip"; SaveTestPackage stores the
        // JSON metadata there.
        return GetPackagePath().Replace(".zip", ".temp.zip");
    }
    
    public static string GetDownloadDirectory()
    {
        return Path.Combine(GetRootDirectory(), "Download");
    }

    public RemoteSession(IPackageDownloader packageDownloader, IStringSetting channelSetting, HttpClient httpClient, IObservableValue lockDownState, DeviceInfoProvider appConfiguration, IRemoteSettingsProvider appConfigurationHandler)
    {
        _packageDownloader = packageDownloader;
        _channelSetting = channelSetting;
        // The config object is taken once here; DownloadPackage reads RemoteUrl from it.
        _appConfig = appConfigurationHandler.Config();
        _httpClient = httpClient;
        _lockDownState = lockDownState;
        _appConfiguration = appConfiguration;
        _appConfigurationHandler = appConfigurationHandler;
    }

    public Task<bool> UploadTestPackage(TestPackage testPackage)
    {
        // A missing URL gives a faulted task rather than a thrown exception.
        if (string.IsNullOrWhiteSpace(testPackage.TestPackageUrl))
            return Task.FromException<bool>(new Exception("Test package URL Not set"));
        
        // The download runs first and the save follows; a save error goes to OnError and
        // suppresses OnNext. Reading task.Result rethrows any fault wrapped in an
        // AggregateException.
        return Observable.Create<bool>(observer =>
                DownloadPackage(testPackage.TestPackageUrl).Subscribe(path =>
                {
                    try
                    {
                        SaveTestPackage(testPackage, path);
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }
                    observer.OnNext(true);
                    observer.OnCompleted();
                }, observer.OnError))
            .ToTask()
            .ContinueWith(task => task.Result);
    }

    private bool IsLocalPath(string path)
    {
        // A colon as the second character marks a local path, e.g. "C:\pkg.zip" is local, while
        // "/pkgs/a.zip" and an empty string are not.
        return path.Skip(1).Take(1).FirstOrDefault() == ':';
    }

    private IObservable<string> DownloadPackage(string path)
    {
        var cancellation = new CancellationTokenSource();
        // A local path is used where it lies; nothing is cleared or downloaded.
        if (IsLocalPath(path)) return Observable.Return(path);

        // The stored package and metadata are deleted before RemoteUrl is checked, so they are
        // gone even when the download then fails.
        ClearTestPackage();
        if (string.IsNullOrWhiteSpace(_appConfig.RemoteUrl))
            return Observable.Throw<string>(new Exception("Remote url not set"));

        var directory = EnsureDirectory(GetDownloadDirectory());
        var localPath = Path.Combine(directory, Guid.NewGuid().ToString());
        var url = string.Join("/", new[] { _appConfig.RemoteUrl.TrimEnd('/'), path.TrimStart('/') });
        ("Downloading " + url + " to " + localPath).LogInfoArg(_appConfig.RemoteUrl);
        // The GUID file name keeps each download separate; the local path is emitted only after
        // the download task completes.
        return HttpDownloadExtensions.DownloadFileAsync(_httpClient, url, localPath, null, cancellation.Token, null)
            .ToObservable()
            .Select(_ => localPath);
    }

    private string EnsureDirectory(params string[] parts)
    {
        var path = Path.Combine(parts);
        Directory.CreateDirectory(path);
        return path;
    }

    public Task<bool> ApplyRemoteUrl(string url)
    {
        // A null channel setting is skipped and the call still reports success.
        _channelSetting?.Publish(url, true);
        return Task.FromResult<bool>(true);
    }

    public void PushStatus(ISocketSubscription status)
    {
        _status.OnNext(status);
    }

    /// <summary>
    /// Clears the saved remote URL, deletes the stored package, then publishes an empty channel
    /// with false.
    /// </summary>
    public void ResetRemoteSession()
    {
        ((ICallbackSource<RemoteClientConfig, IClientConfig>)_appConfigurationHandler).ConfigAndSave(e => e.RemoteUrl = string.Empty);
        ClearTestPackage();
        _channelSetting?.Publish(string.Empty, false);
    }

    public void Initialize(bool testDownloaded = true)
    {
        "Preparing kiosk browser mode".LogInfo();
        ((ICallbackSource<RemoteClientConfig, IClientConfig>)_appConfigurationHandler).ConfigAndSave(e => e.AllowKeyboardWindowsKey = false);
        // The download folder is removed on every call, even when testDownloaded is false.
        DirectoryHelper.DeleteDirectory(GetDownloadDirectory());
        if (testDownloaded == false) return;
        TestPackage testPackage = GetTestPackage();
        // Wait blocks until the upload finishes and rethrows its failure.
        if (testPackage != null) UploadTestPackage(testPackage).Wait();
    }

    public void UpdateRemoteUrl(string url)
    {
        ((ICallbackSource<RemoteClientConfig, IClientConfig>)_appConfigurationHandler).ConfigAndSave(e => e.RemoteUrl = url);
    }

    public Task<bool> ApplyLockDown(LockDownBrowserMsg msg)
    {
        try
        {
            // Lock-down is stored as the inverse of Unlock; the ack reports the Unlock value.
            _lockDownState.SetValue(new BoolValue(!msg.Unlock));
            msg.Ack($"Lock down browser set to {msg.Unlock}");
            return Task.FromResult<bool>(true);
        }
        catch (Exception e)
        {
            msg.Ack($"Tried to Lockdown browser but Error {e.Message} is thrown");
            // The failure is acknowledged and then rethrown, so the caller still sees it.
            throw;
        }
    }

    public Task<bool> ApplySecondaryRemote(SecondaryRemoteInfoMsg remoteInfo, string remoteId)
    {
        ((ICallbackSource<RemoteClientConfig, IClientConfig>)_appConfigurationHandler).ConfigAndSave(delegate (RemoteClientConfig e)
        {
            // The message is saved before the IP is checked, so it is written even for an empty
            // IP.
            e.Message = $"Setting Cross Control IP to {remoteInfo.IpAddress}";
        });
        // An empty IP succeeds without publishing anything or sending an ack.
        if (string.IsNullOrWhiteSpace(remoteInfo.IpAddress)) return Task.FromResult<bool>(true);
        try
        {
            PublishOutputLines(remoteInfo.IpAddress);
            remoteInfo.Ack($"Set secondary remote url {remoteInfo.IpAddress}");
            return Task.FromResult<bool>(true);
        }
        catch (Exception e)
        {
            remoteInfo.Ack($"Tried to Set secondary remote url {e.Message}");
            throw;
        }
    }

    public void PublishOutputLines(string text)
    {
        foreach (var remote in RemoteAddressHub.SplitLines(text))
        {
            RemoteAddressHub.Messages.OnNext(new PipeMessage { Payload = remote });
        }
    }

    public void SaveTestPackage(TestPackage msg, string downloadedTestPackageLocation)
    {
        // The metadata records the fixed package path, not the download location.
        TestPackage testPackage = new TestPackage(msg.Id, GetPackagePath(), msg.Password,
            msg.StartUrl, msg.ShouldClean, msg.ReportProgress);
        EnsureDirectory(GetRootDirectory());
        File.WriteAllText(GetPackageMetadataPath(), JsonHelper.ToJson(testPackage));
        // Copying is skipped when the source already is the fixed path, which would otherwise
        // delete the file before copying it.
        if (downloadedTestPackageLocation != GetPackagePath())
            try
            {
                // The old file is deleted first because File.Copy without overwrite throws when
                // the target exists.
                if (File.Exists(GetPackagePath())) File.Delete(GetPackagePath());
                File.Copy(downloadedTestPackageLocation, GetPackagePath());
            }
            catch (Exception e)
            {
                // A copy failure fails the upload; the metadata left behind is not read without a package.
                Log.LogError("Error copying test pack to target folder", e);
                throw;
            }
    }

    public TestPackage GetTestPackage()
    {
        // Both the package and its metadata must exist; otherwise there is no package.
        if (File.Exists(GetPackagePath()) == false || File.Exists(GetPackageMetadataPath()) == false) return null;
        return JsonHelper.FromJson<TestPackage>(File.ReadAllText(GetPackageMetadataPath()));
    }

    public void ClearTestPackage()
    {
        if (File.Exists(GetPackagePath()))
            File.Delete(GetPackagePath());
        // The message is saved even when there was nothing to delete.
        if (File.Exists(GetPackageMetadataPath())) File.Delete(GetPackageMetadataPath());
        ((ICallbackSource<RemoteClientConfig, IClientConfig>)_appConfigurationHandler).ConfigAndSave(
            delegate (RemoteClientConfig e) { e.Message = "Successfully deleted test package"; });
    }
}
