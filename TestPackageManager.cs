using SelmeNex.Domain.Interfaces.Remote;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Downloads, stores and replays test packages, and relays lock, peer-address and connection
/// commands from the server into local state.
/// </summary>
internal sealed class TestPackageManager : IRemoteService
{
    private readonly IDownloader downloader;
    private readonly IPropertyBag propertyBag;
    private readonly IPairingState settings;
    private readonly HttpClient http;
    private readonly IMessageSink blockService;
    private readonly IConfigMarker configMarker;
    private readonly StateStore stateStore;

    private readonly ReplaySubject<ISocketSubscription> messenger = new ReplaySubject<ISocketSubscription>(1);

    public TestPackageManager(
        IDownloader downloader
        , IPropertyBag propertyBag
        , HttpClient http
        , IMessageSink blockService
        , IConfigMarker configMarker
        , StateStore stateStore
    )
    {
        this.downloader = downloader;
        this.propertyBag = propertyBag;
        // The pairing state is read once here, so a RemoteUrl changed later through Connect or
        // Disconnect is not seen by Import unless the same object is updated in place.
        this.settings = stateStore.GetResult();
        this.http = http;
        this.blockService = blockService;
        this.configMarker = configMarker;
        this.stateStore = stateStore;
    }

    public static string GetDataRoot()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Rentatec Replay\remote");
    }

    public static string GetTestPackagePath()
    {
        return Path.Combine(GetDataRoot(), "test_package.zip");
    }

    public static string GetTestPackageMetadataPath()
    {
        // Replaces every ".zip" in the path, not just the extension, so a data folder whose name
        // contains ".zip" would also be rewritten.
        return GetTestPackagePath().Replace(".zip", ".json");
    }

    public static string GetRemoteCachePath()
    {
        return Path.Combine(GetDataRoot(), "packages");
    }

    public Task<bool> RunTestPackageAsync(TestPackage package)
    {
        // A blank package URL fails the task at once without touching the stored package.
        if (ReactiveExtensions.IsBlank(package.TestPackageUrl))
        {
            return Task.FromException<bool>(new Exception("Invalid package"));
        }
        return
            ReactiveExtensions.CreateObservable<bool>(o =>
                {
                    // The task completes only after the file is copied into place; a download or
                    // copy error reaches the caller as a faulted task.
                    return Import(package.TestPackageUrl)
                        .Subscribe(
                            file =>
                            {
                                try
                                {
                                    RunTestPackage(package, file);
                                }
                                catch (Exception ex)
                                {
                                    o.OnError(ex);
                                    return;
                                }
                                o.OnNext(true);
                                o.OnCompleted();
                            },
                            o.OnError
                        );
                }
            )
            .ToTask()
            .ContinueWith(t => t.Result)
            ;
    }

    bool IsFullPath(string path)
    {
        // Treats a path as local when its second character is a colon, as in "C:\tests\a.zip"; UNC
        // paths and relative paths count as remote.
        return path.ToCharArray().Skip(1).Take(1).FirstOrDefault() == ':';
    }

    IObservable<string> Import(string zipOrFilePath)
    {
        var cancellation = new CancellationTokenSource();
        if (IsFullPath(zipOrFilePath))
        {
            // We dont need to do anything as the path will be read by the replayer
            return Observable.Return(zipOrFilePath);
        }

        // The stored package is cleared before the URL check, so a failed import still leaves
        // NoPackage set to true.
        ClearTestPackage();

        if (ReactiveExtensions.IsBlank(settings.RemoteUrl))
        {
            return Observable.Throw<string>(new Exception("No url available to download test package."));
        }

        var packagePath = ResolvePath(new[] { GetRemoteCachePath() });

        var downloadUri = string.Join("/", settings.RemoteUrl.TrimEnd('/'), zipOrFilePath.TrimStart('/'));

        // A fresh GUID name keeps repeated downloads from colliding inside the cache folder.
        var path = Path.Combine(packagePath,
            Guid.NewGuid().ToString());

        Logger.Write("Loading test package from remote : [" + downloadUri + "] => [" + path, settings.RemoteUrl);

        return
            http.DownloadFileWithProgress(
                downloadUri,
                path,
                null,
                cancellation.Token
            )
            .ToObservable()
            .Do((t) => Logger.Info($"Downloaded file to {path}"))
            .Select(_ => path)
            ;
    }

    private string ResolvePath(string [] args)
    {
        var path = Path.Combine(args);
        Directory.CreateDirectory(path);
        return path;
    }

    public Task<bool> ApplyServerUrl(string url)
    {
        propertyBag?.Publish(url, true);
        return Task.FromResult(true);
    }

    public void SendMessage(ISocketSubscription session)
    {
        messenger.OnNext(session);
    }

    public void Disconnect()
    {
        // Clearing RemoteUrl first means a later Import fails with the no-url error until Connect
        // is called again.
        stateStore.Subscribe(config => config.RemoteUrl = null);
        ClearTestPackage();
        propertyBag?.Publish(string.Empty, false);
    }

    public void SetResult(bool relaunch = true)
    {
        Logger.Info("Resetting test package...");
        stateStore.Subscribe(config => config.NoPackage = false);

        // Deletes the whole download cache; the stored package and its JSON survive, so a relaunch
        // replays the last imported package.
        PathDeleter.DeletePaths(new[] { GetRemoteCachePath() });

        if (!relaunch)
        {
            return;
        }

        var item = LoadTestPackage();
        if (item != null)
        {
            // Blocks the calling thread until the replayed import finishes and rethrows its
            // failure.
            ReactiveExtensions.GetResultOrThrow(RunTestPackageAsync(item));
        }
    }

    public void Connect(string url)
    {
        stateStore.Subscribe(config => config.RemoteUrl = url);
    }

    public Task<bool> LockDownBrowserAsync(LockDownBrowserMsg message)
    {
        try
        {
            // The lock flag is the inverse of Unlock, so an unlock message sends false.
            blockService.Receive(new BoolValue(!message.Unlock));
            message.Ack(string.Format(ResourceStrings2.Get(1517522773), message.Unlock));
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            message.Ack(ResourceStrings2.Get(1517522812) + ex.Message + ResourceStrings2.Get(1517522837));
            // The failure is acknowledged to the server before being rethrown to the caller.
            throw;
        }
    }

    public Task<bool> SendSecondaryInfoAsync(SecondaryRemoteInfoMsg message, string address)
    {
        // The secondary address and its source are stored even when the address is blank.
        stateStore.Subscribe(config =>
        {
            config.SecondaryIpAddress = message.IpAddress;
            config.SecondarySource = address;
        });

        if (ReactiveExtensions.IsBlank(message.IpAddress))
        {
            return Task.FromResult(true);
        }

        try
        {
            SendMessageText(message.IpAddress);
            message.Ack(ResourceStrings2.Get(1517522845) + message.IpAddress + ResourceStrings2.Get(1517522837));
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            message.Ack(ResourceStrings2.Get(1517522848) + ex.Message + ResourceStrings2.Get(1517522837));
            throw;
        }
    }

    public void SendMessageText(string address)
    {
        // Raises one discovery event per resolved host, so a name with several addresses yields
        // several events.
        foreach (var host in RemoteAddressHub.SplitLines(address))
        {
            RemoteAddressHub.Messages.OnNext(new PipeMessage { Payload = host });
        }
    }

    public void RunTestPackage(TestPackage package, string file)
    {
        var local = new TestPackage(package.Id, GetTestPackagePath(), package.Password, package.StartUrl, package.ShouldClean, package.ReportProgress);
        // Metadata is written before the copy and points at the fixed package path, not the
        // downloaded file.
        File.WriteAllText(GetTestPackageMetadataPath(), JsonHelper.ToJson(local));

        // Skipped when the file is already at the package path, since deleting it first would lose
        // the source.
        if (file != GetTestPackagePath())
        {
            try
            {
                if (File.Exists(GetTestPackagePath()))
                {
                    File.Delete(GetTestPackagePath());
                }
                File.Copy(file, GetTestPackagePath());
            }
            catch (Exception ex)
            {
                // A failed copy fails the import, leaving metadata that LoadTestPackage will reject
                // only if the zip is absent.
                Logger.Write(ResourceStrings2.Get(1517522893), ex);
                throw;
            }
        }
    }

    public TestPackage LoadTestPackage()
    {
        // Both the zip and its JSON must exist; either one alone is treated as no package.
        if (!File.Exists(GetTestPackagePath()) || !File.Exists(GetTestPackageMetadataPath()))
        {
            return null;
        }
        return JsonHelper.FromJson<TestPackage>(File.ReadAllText(GetTestPackageMetadataPath()));
    }

    public void ClearTestPackage()
    {
        if (File.Exists(GetTestPackagePath()))
        {
            File.Delete(GetTestPackagePath());
        }
        if (File.Exists(GetTestPackageMetadataPath()))
        {
            File.Delete(GetTestPackageMetadataPath());
        }
        stateStore.Subscribe(config => config.NoPackage = true);
    }
}
