using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces;
using SelmeNex.Domain.Services.Application;
using SelmeNex.Domain.Services.System;
using StructureMap;
using StructureMap.Pipeline;

internal static class Program
{
    /// <summary>
    /// The start: splash, settings, log, remote client and the main window, which runs until the
    /// user closes it. Without "-i" the program relaunches itself interactive and starts the
    /// service hidden.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        var registry = new ServiceRegistry();
        var container = new Container(registry);
        var forms = CreateFormFactory(container);
        var coordinator = container.GetInstance<ConnectionCoordinator>();

        if (!args.Contains("-i"))
            return Relaunch(new ConnectionWatchdog(null, container.GetInstance<DeviceInfoProvider>(), container.GetInstance<IProcessStarter>()));

        forms.Create();
        var splash = forms.CreateForm<SplashForm>();
        splash.Show();

        IDeviceSettingsReadOnly settings = null;
        IDisposable logScope = null, bootstrap = null;
        Form window = null;
        splash.ConnectWithTimeout("Loading settings", "settings", () => settings = container.GetInstance<AppConfigRepository>().GetResult());
        splash.ConnectWithTimeout("Starting the log", "log", () => logScope = Log.BeginScope(Path.Combine(ConfigRepositoryBase<AppConfig, IDeviceSettingsReadOnly>.DataFolder, "logs", "selmenex.log")));
        ("Starting " + registry.GetName() + " on " + settings.DeviceName + " (" + settings.DeviceId + ")").LogInfo();
        splash.ConnectWithTimeout("Checking the machine", "vm", () => DetectVm());
        splash.ConnectWithTimeout("Starting the remote client", "remote", () =>
        {
            bootstrap = registry.Bootstrap(container, true, false);
            coordinator.Start();
        });
        splash.ConnectWithTimeout("Opening " + settings.StartUrl, "window", () =>
        {
            var host = (ChromeHost)container.GetInstance<IApiHostFactory>().Create(settings.StartUrl, LabelCatalog.DefaultTitle);
            window = host.BrowserControl().FindForm();
            ClearClipboard();
        });
        splash.Close();
        registry.Register(forms, (IForm)window);

        forms.RunForm((IForm)window);

        "Main window closed".LogInfo();
        Clean(new ConnectionWatchdog(coordinator.RemoteClient, container.GetInstance<DeviceInfoProvider>(), container.GetInstance<IProcessStarter>()), container.GetInstance<RemoteSession>());
        container.GetInstance<IStoppable>().Stop();
        bootstrap?.Dispose();
        logScope?.Dispose();
        return 0;
    }

    /// <summary>
    /// Forms come from the container, the named parameters passed to their constructors.
    /// </summary>
    internal static FormFactory CreateFormFactory(IContainer container)
    {
        return new FormFactory((type, parameters) => (IForm)container.GetInstance(type, new ExplicitArguments(parameters)));
    }

    private static int Relaunch(ConnectionWatchdog watchdog)
    {
        try
        {
            watchdog.StartInForegroundMode();
            watchdog.LaunchHidden();
        }
        catch (Exception e)
        {
            "Could not relaunch the program".LogError(e);
            return 1;
        }
        return 0;
    }

    private static void DetectVm()
    {
        try
        {
            ("Virtual machine: " + (new VmDetector().Detect()?.ToString() ?? "none")).LogInfo();
        }
        catch (Exception e)
        {
            "Virtual machine detection failed".LogError(e);
        }
    }

    private static void ClearClipboard()
    {
        try
        {
            new ClipboardService().Refresh();
        }
        catch (Exception e)
        {
            "Could not clear the clipboard".LogError(e);
        }
    }

    /// <summary>
    /// Deletes the downloads and the kept package when the settings and the remote allow it.
    /// </summary>
    private static void Clean(ConnectionWatchdog watchdog, RemoteSession session)
    {
        try
        {
            if (!watchdog.ShouldClean())
                return;
            if (PathDeleter.DeletePaths(new[] { RemoteSession.GetDownloadDirectory() }))
                "Some downloads could not be deleted".LogInfo();
            session.ClearTestPackage();
        }
        catch (Exception e)
        {
            "Clean-up failed".LogError(e);
        }
    }
}
