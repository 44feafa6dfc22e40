using SelmeNex.Domain.Interfaces.Remote;
using Xunit;

public class JsonHelperTests
{
    [Fact]
    public void KeepsATestPackageWithoutItsProgressCallback()
    {
        var json = JsonHelper.ToJson(new TestPackage("pkg-1", "/packages/a.zip", "secret", "http://127.0.0.1/", true, null));

        Assert.DoesNotContain("ReportProgress", json);
        var back = JsonHelper.FromJson<TestPackage>(json);
        Assert.Equal("pkg-1", back.Id);
        Assert.Equal("/packages/a.zip", back.TestPackageUrl);
        Assert.True(back.ShouldClean);
    }
}
