using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>
/// Tests that change static state (the Log writers, the settings folder) run one at a time.
/// </summary>
[CollectionDefinition("Static state", DisableParallelization = true)]
public class StaticStateCollection { }

[Collection("Static state")]
public class LogTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "selmenex-log-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        Log.ResetWriters();
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    private static string Read(string path)
    {
        using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    [Fact]
    public void ScopeWritesRedactedCutTextOfEveryLoggerToTheErrorAndDailyFiles()
    {
        var path = Path.Combine(folder, "logs", "app.log");
        using (Log.BeginScope(path))
        {
            "Started. You are currently offline\rNext".LogInfo();
            new string('x', 6000).LogInfo();
            "Failed. You are currently locked\r".LogError(new InvalidOperationException("boom"));
            Logger.Info("Deleting folder: ", "/tmp/a");
            Logger.Error("Logger failure", null);
            LogExtensions.LogInfo("extension info");
            LogExtensions.LogError("extension failure", null);
        }

        var daily = Read(Path.Combine(folder, "logs", "app." + DateTime.Today.ToString("dd_MM_yyyy") + ".log"));
        var errors = Read(path);
        Assert.Contains("Started. Next", daily);
        Assert.DoesNotContain("You are currently", daily + errors);
        Assert.Contains("Message logged exceeds 5000 characters", daily);
        Assert.DoesNotContain(new string('x', 251), daily);
        Assert.Contains("[ERROR]Failed.  => System.InvalidOperationException: boom", errors);
        Assert.Contains("Deleting folder: /tmp/a", daily);
        Assert.Contains("extension info", daily);
        Assert.Contains("Logger failure", errors);
        Assert.Contains("extension failure", errors);
        Assert.Contains("End Logging", daily);
        Assert.Contains("End Logging", errors);
    }

    [Fact]
    public void ThreadsLoggingAtOnceEachKeepWholeLines()
    {
        var path = Path.Combine(folder, "app.log");
        using (Log.BeginScope(path))
        {
            var threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                for (var i = 0; i < 5000; i++) ("line " + t + " " + i).LogInfo();
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
        }

        var lines = Read(Path.ChangeExtension(path, "." + DateTime.Today.ToString("dd_MM_yyyy") + ".log")).Split('\n').Where(l => l.Contains("line")).ToList();
        Assert.Equal(20000, lines.Count);
        Assert.All(lines, l => Assert.Matches(@"^\[[^\]]+\]line \d \d+\r?$", l));
    }

    [Fact]
    public void ScopeOnABareFileNameWritesInTheWorkingFolder()
    {
        var name = "selmenex-" + Guid.NewGuid().ToString("N") + ".log";
        var daily = Path.ChangeExtension(name, "." + DateTime.Today.ToString("dd_MM_yyyy") + ".log");
        try
        {
            using (Log.BeginScope(name))
                "bare scope".LogInfo();
            Assert.Contains("bare scope", Read(daily));
        }
        finally
        {
            Log.ResetWriters();
            File.Delete(name);
            File.Delete(daily);
        }
    }

    [Theory]
    [InlineData(512d, false, "512 B")]
    [InlineData(1536d, false, "1.5 KB")]
    [InlineData(1500000d, true, "1.5 MB")]
    [InlineData(1099511627776d, false, "1 TB")]
    public void FormatsByteSizes(double size, bool decimalUnits, string expected)
    {
        Assert.Equal(expected, size.FormatByteSize(decimalUnits));
    }
}
