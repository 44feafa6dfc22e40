using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using SelmeNex.Domain.Interfaces.Remote;
using Xunit;

[Collection("Remote")]
public class RemoteSessionTests : DataFolderTest
{
    private readonly StandInServer server;

    public RemoteSessionTests(StandInServer server)
    {
        this.server = server;
    }

    [Fact]
    public void Upload_DownloadsFromRemoteUrlAndKeepsTheZipWithMetadata_InitializeUploadsTheKeptPackageAgain()
    {
        var session = NewContainer(server.Url + "/").GetInstance<RemoteSession>();

        Assert.True(session.UploadTestPackage(Package("/packages/test_package.zip")).Result);
        var download = Assert.Single(Directory.GetFiles(RemoteSession.GetDownloadDirectory()));
        var zip = File.ReadAllBytes(download);
        Assert.Equal(zip, File.ReadAllBytes(RemoteSession.GetPackagePath()));
        Assert.Equal(RemoteSession.GetPackagePath(), session.GetTestPackage().TestPackageUrl);

        // A server path stands in for the package path (read in place only with a drive colon).
        Keep(RemoteSession.GetPackagePath(), RemoteSession.GetPackageMetadataPath(), "/packages/test_package.zip");
        session.Initialize(true);
        Assert.False(File.Exists(download));
        Assert.Equal("pkg-2", session.GetTestPackage().Id);
        Assert.Equal(zip, File.ReadAllBytes(RemoteSession.GetPackagePath()));
    }

    [Fact]
    public void Upload_KeepsADriveColonPathAsIs_WithoutRemoteUrl_AndFailsWhenItCannotBeCopied()
    {
        var container = NewContainer(null);
        var session = container.GetInstance<RemoteSession>();
        var manager = Manager(container);
        // Off Windows this names a file in the working folder.
        var local = @"C:\packages\test_package.zip";

        Assert.ThrowsAny<Exception>(() => session.UploadTestPackage(Package(local)).Wait());
        Assert.ThrowsAny<Exception>(() => manager.RunTestPackageAsync(Package(local)).Wait());
        Assert.Null(session.GetTestPackage());
        File.WriteAllText(local, "PK local");
        try
        {
            Assert.True(session.UploadTestPackage(Package(local)).Result);
        }
        finally
        {
            File.Delete(local);
        }
        Assert.Equal("PK local", File.ReadAllText(RemoteSession.GetPackagePath()));
        Assert.False(Directory.Exists(RemoteSession.GetDownloadDirectory()));
        Assert.Contains("\"TestPackageUrl\":" + JsonHelper.ToJson(RemoteSession.GetPackagePath()), File.ReadAllText(RemoteSession.GetPackageMetadataPath()));
    }

    [Theory]
    [InlineData("http://127.0.0.1:1", " ", "Test package URL Not set", true)]
    [InlineData(null, "/packages/test_package.zip", "Remote url not set", false)]
    public void Upload_FailsWithoutPackageUrlOrRemoteUrl_AndClearsTheKeptPackageOnlyForTheDownload(string remoteUrl, string packageUrl, string error, bool kept)
    {
        var session = NewContainer(remoteUrl).GetInstance<RemoteSession>();
        Keep(RemoteSession.GetPackagePath(), RemoteSession.GetPackageMetadataPath(), "/packages/test_package.zip");

        var failure = Assert.ThrowsAny<Exception>(() => session.UploadTestPackage(Package(packageUrl)).Wait());
        Assert.Equal(error, failure.GetBaseException().Message);
        Assert.Equal(kept, File.Exists(RemoteSession.GetPackagePath()));
        Assert.Equal(kept, File.Exists(RemoteSession.GetPackageMetadataPath()));
    }

    [Theory]
    [InlineData(" ", "Invalid package", true, false)]
    [InlineData("/packages/test_package.zip", "No url available to download test package.", false, true)]
    public void TestPackageManager_FailsWithItsOwnErrors_AndMarksNoPackageWhenItClears(string packageUrl, string error, bool kept, bool noPackage)
    {
        var container = NewContainer(null);
        var manager = Manager(container);
        Keep(TestPackageManager.GetTestPackagePath(), TestPackageManager.GetTestPackageMetadataPath(), "/packages/test_package.zip");

        var failure = Assert.ThrowsAny<Exception>(() => manager.RunTestPackageAsync(Package(packageUrl)).Wait());
        Assert.Equal(error, failure.GetBaseException().Message);
        Assert.Equal(kept, manager.LoadTestPackage() != null);
        Assert.Equal(noPackage, ((RemoteClientConfig)container.GetInstance<StateStore>().GetResult()).NoPackage);
    }

    [Fact]
    public void TestPackageManager_KeepsJsonMetadata_AndSetResultUploadsTheKeptPackageAgain()
    {
        var manager = Manager(NewContainer(server.Url));

        Assert.True(manager.RunTestPackageAsync(Package("/packages/test_package.zip")).Result);
        Assert.Equal(TestPackageManager.GetTestPackagePath(), JsonHelper.FromJson<TestPackage>(File.ReadAllText(TestPackageManager.GetTestPackageMetadataPath())).TestPackageUrl);
        Keep(TestPackageManager.GetTestPackagePath(), TestPackageManager.GetTestPackageMetadataPath(), "/packages/test_package.zip");

        manager.SetResult(true);
        Assert.Single(Directory.GetFiles(TestPackageManager.GetRemoteCachePath()));
        Assert.Equal("pkg-2", manager.LoadTestPackage().Id);
    }

    private static TestPackageManager Manager(StructureMap.Container container) =>
        new TestPackageManager(container.GetInstance<IDownloader>(), container.GetInstance<SettingNotifier>(), container.GetInstance<HttpClient>(),
            container.GetInstance<IMessageSink>(), container.GetInstance<IConfigMarker>(), container.GetInstance<StateStore>());

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ApplyLockDown_SetsTheLockFlagToNotUnlock_AndAcknowledges(bool unlock)
    {
        var container = NewContainer(null);
        object ack = null;

        Assert.True(container.GetInstance<RemoteSession>().ApplyLockDown(new LockDownBrowserMsg { Unlock = unlock, Ack = a => ack = a }).Result);
        Assert.Equal(!unlock, container.GetInstance<IObservableValue>().GetCurrent().Value);
        Assert.Equal("Lock down browser set to " + unlock, ack);
    }

    [Fact]
    public void SplitLines_SplitsAddressLists_ResolveLinesDropsThisMachine()
    {
        Assert.Equal(new[] { "a:1", "b", "http://c/", "d" }, RemoteAddressHub.SplitLines(" a:1,b;\r\nhttp://c/\t d ;"));
        Assert.Equal(new[] { "remote-host:3400", "http://remote.example/" },
            RemoteAddressHub.ResolveLines("remote-host:3400, localhost:3400; http://LOCALHOST/ 127.0.0.1\nhttp://127.0.0.1:3400/ http://remote.example/", new LocalAddressSource()));
    }
}
