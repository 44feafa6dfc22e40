using System;
using System.IO;
using SelmeNex.Domain.Interfaces;
using SelmeNex.Domain.Interfaces.Remote;
using Xunit;

[Collection("Static state")]
public class SettingsTests : DataFolderTest
{

    [Fact]
    public void StoresSaveAndLoadAgain()
    {
        var deviceId = new AppConfigRepository().GetResult().DeviceId;
        Assert.Equal(deviceId, new AppConfigRepository().GetResult().DeviceId);

        new StateStore().Subscribe(config => config.RemoteUrl = "http://127.0.0.1:5000/");
        Assert.Equal("http://127.0.0.1:5000/", new StateStore().Config().RemoteUrl);

        var repository = new AppConfigRepository();
        File.WriteAllText(repository.FilePath, "{ not json");
        Assert.NotEqual(deviceId, repository.GetResult().DeviceId);
    }

    [Fact]
    public void CacheKeyComparesAndHashesBothParts()
    {
        var key = new CacheKey((Kind)1, (Level)2);
        var same = new CacheKey((Kind)1, (Level)2);
        var swapped = new CacheKey((Kind)2, (Level)1);

        Assert.True(key.Equals(same) && key.Equals((object)same));
        Assert.Equal(key.GetHashCode(), same.GetHashCode());
        Assert.False(key.Equals(swapped) || key.Equals((object)swapped));
        Assert.NotEqual(key.GetHashCode(), swapped.GetHashCode());
        Assert.True(new CacheKey((Level)3).Equals(new CacheKey(default(Kind), (Level)3)));
        Assert.False(key.Equals(null) || key.Equals("key"));
    }

    [Fact]
    public void DeviceItemComparesAndHashesBothParts()
    {
        var item = new DeviceItem((PrimaryKey)5, (SecondaryKey)2);
        var same = new DeviceItem((PrimaryKey)5, (SecondaryKey)2);
        var swapped = new DeviceItem((PrimaryKey)2, (SecondaryKey)5);

        Assert.True(item.Equals(same) && item.Equals((object)same));
        Assert.Equal(item.GetHashCode(), same.GetHashCode());
        Assert.False(item.Equals(swapped) || item.Equals((object)swapped));
        Assert.NotEqual(item.GetHashCode(), swapped.GetHashCode());
        Assert.True(new DeviceItem((SecondaryKey)3).Equals(new DeviceItem(default(PrimaryKey), (SecondaryKey)3)));
        Assert.False(item.Equals(null) || item.Equals("item"));
    }
}
