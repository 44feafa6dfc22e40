using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces.Remote;

internal sealed class ConnectionWatchdog : IBackgroundLauncher
{
    private readonly ISocketConnection _remote;
    private readonly DeviceInfoProvider _appConfiguration;
    private readonly IProcessStarter _environment;

    public ConnectionWatchdog(ISocketConnection remote, DeviceInfoProvider appConfiguration, IProcessStarter environment)
    {
        _remote = remote;
        _appConfiguration = appConfiguration;
        _environment = environment;
    }

    /// <summary>
    /// Relaunches the current executable with the same arguments plus "-i"; the current process is
    /// left running.
    /// </summary>
    public void StartInForegroundMode()
    {
        ProcessStartInfo processInfo;
        using (var current = _environment.CurrentProcess()) processInfo = current.StartInfo;
        processInfo.FileName = Application.ExecutablePath;
        // Skip(1) drops the executable path that GetCommandLineArgs returns as its first element;
        // each argument is quoted as the command line needs, so one with a space stays whole.
        processInfo.Arguments = string.Join(" ", _environment.GetCommandLineArgs().Skip(1).Concat(new[] { "-i" }).Select(QuoteArgument));

        // Invoked through reflection because the method is non-public; the null-conditional call
        // means nothing happens if it does not exist.
        typeof(Application)
            .GetMethod("UseVisualStyles", BindingFlags.NonPublic | BindingFlags.Static)
            ?.Invoke(null, null);

        _environment.StartProcess(processInfo)?.Dispose();
    }

    /// <summary>
    /// Windows command-line quoting: backslashes before a quote, or before the closing quote, are
    /// doubled and the quote is escaped.
    /// </summary>
    private static string QuoteArgument(string argument)
    {
        if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return argument;
        return "\"" + Regex.Replace(Regex.Replace(argument, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
    }

    public void LaunchHidden()
    {
        // Reuses the current process StartInfo, so other settings already on it carry over into
        // the hidden launch.
        ProcessStartInfo processInfo;
        using (var current = _environment.CurrentProcess()) processInfo = current.StartInfo;
        processInfo.CreateNoWindow = true;
        // CreateNoWindow only takes effect when UseShellExecute is false.
        processInfo.UseShellExecute = false;
        processInfo.WindowStyle = ProcessWindowStyle.Hidden;
        // A relative file name, so it resolves against the working directory rather than the
        // executable path.
        processInfo.FileName = "privaLioService.exe";
        _environment.StartProcess(processInfo)?.Dispose();
    }

    /// <summary>
    /// When disconnected, only local config decides; when connected, cleaning also needs no test to
    /// be active.
    /// </summary>
    public bool ShouldClean()
    {
        if (_remote.IsConnected == false)
        {
            "Remote is not connected ignoring".LogInfo();
            return _appConfiguration.Config().ShouldClean;
        }

        // Blocks on Result, so a remote call that hangs blocks the caller too.
        return _remote.TestIsActive().Result == false && _appConfiguration.Config().ShouldClean;
    }
}
