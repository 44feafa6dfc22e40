/*
 * Exposes a "systemInfo" section whose named operations report app version and device identity,
 * record a validated version and release hash into the app configuration, forward interaction and
 * kiosk-mode notifications to optional callbacks, and read or write a kiosk-mode flag. The base
 * type looks up each operation by name in the table built by Handlers and dispatches to a private
 * method here. Every dependency is injected and checked for null up front. The only state is those
 * references; stored values live in the injected configuration and store.
 */
using SelmeNex.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

internal sealed class AppSettingsService : FeedBase
{
    private static readonly Regex m_VersionNumberRegex = new(@"^\d+\.\d+\.\d+\.\d+$", RegexOptions.Compiled);
    /// <summary>
    /// Exactly 40 ASCII letters or digits, with nothing before or after.
    /// </summary>
    private static readonly Regex m_ReleaseHashRegex = new(@"^[a-zA-Z0-9]{40}$", RegexOptions.Compiled);
    private readonly IConfigMarker m_AppConfigDirector;
    private readonly IVersionInfo m_AppInfoDirector;
    private readonly IDownloader m_DeviceInfoDirector;
    private readonly IMessageSink m_KeyValueStore;
    /// <summary>
    /// Both callbacks are optional; a null one makes its notification a no-op.
    /// </summary>
    private readonly Action? m_OnInteracted;
    private readonly Action? m_OnKioskModeChanged;

    public AppSettingsService(IConfigMarker appConfigDirector, IVersionInfo appInfoDirector,
        IDownloader deviceInfoDirector, IMessageSink keyValueStore, Action? onInteracted = null,
        Action? onKioskModeChanged = null)
    {
        if (appConfigDirector == null)
            throw new ArgumentNullException(nameof(appConfigDirector));
        if (appInfoDirector == null)
            throw new ArgumentNullException(nameof(appInfoDirector));
        if (deviceInfoDirector == null)
            throw new ArgumentNullException(nameof(deviceInfoDirector));
        if (keyValueStore == null)
            throw new ArgumentNullException(nameof(keyValueStore));
        m_AppConfigDirector = appConfigDirector;
        m_AppInfoDirector = appInfoDirector;
        m_KeyValueStore = keyValueStore;
        m_DeviceInfoDirector = deviceInfoDirector;
        m_OnInteracted = onInteracted;
        m_OnKioskModeChanged = onKioskModeChanged;
    }

    public override string SectionName => "systemInfo";

    /// <summary>
    /// Keys are the operation names callers use; each handler wraps the matching private method
    /// below.
    /// </summary>
    protected override IReadOnlyDictionary<string, ServiceHandler> Handlers()
    {
        return new Dictionary<string, ServiceHandler>
        {
            ["notifyInteracted"] = new DelegateHandler(new Action(OnNotifyInteracted)),
            ["getAppVersionInfo"] =
                new AsyncAdapter<GetAppVersionInfoResult>(OnGetAppVersionInfo, null),
            ["getDeviceLinksStatus"] = new AsyncAdapter<DeviceIdentity>(
                OnGetDeviceLinksStatus, null),
            ["setDeviceLinksStatus"] =
                new AsyncActionHandler<AppVersionRequest>(OnSetDeviceLinksStatus, null),
            ["notifyKioskModeChanged"] = new DelegateHandler(new Action(OnKioskModeChanged)),
            ["setKioskMode"] = new DelegateHandler(new Func<string, string>(OnSetKioskMode))
        };
    }

    private void OnNotifyInteracted()
    {
        m_OnInteracted?.Invoke();
    }

    private GetAppVersionInfoResult OnGetAppVersionInfo()
    {
        return new GetAppVersionInfoResult(m_AppInfoDirector.GetVersion(), m_AppInfoDirector.GetBuild());
    }

    /// <summary>
    /// Fills each field on its own: the configuration value wins, and the downloader's value is
    /// used only when that one is null. If the config has an id but no name, the name comes from
    /// the downloader; if both lack a field, it stays null.
    /// </summary>
    private DeviceIdentity OnGetDeviceLinksStatus()
    {
        var appConfiguration = m_AppConfigDirector.GetResult();
        var downloadRequest = m_DeviceInfoDirector.Configure();
        var deviceId = appConfiguration?.DeviceId ?? downloadRequest?.DeviceId;
        var deviceName = appConfiguration?.DeviceName ?? downloadRequest?.DeviceName;
        return new DeviceIdentity(deviceId, deviceName);
    }

    private void OnSetDeviceLinksStatus(AppVersionRequest args)
    {
        var payloadVersionNumber = args.VersionNumber?.Trim();
        if (payloadVersionNumber == null || !m_VersionNumberRegex.IsMatch(payloadVersionNumber))
            throw new Exception("The version number '" + (payloadVersionNumber ?? "<null>") + "' is invalid");

        // The hash is optional: null skips the check, but any non-null value must match after
        // trimming.
        var payloadReleaseHash = args.ReleaseHash?.Trim();
        if (payloadReleaseHash != null && !m_ReleaseHashRegex.IsMatch(payloadReleaseHash))
            throw new Exception("The release hash '" + payloadReleaseHash + "' is invalid");

        ((IResultStream<AppConfig, IDeviceSettingsReadOnly>)m_AppConfigDirector).Subscribe(config =>
        {
            config.VersionNumber = payloadVersionNumber;
            config.ReleaseHash = payloadReleaseHash;
        });
    }

    private void OnKioskModeChanged()
    {
        m_OnKioskModeChanged?.Invoke();
    }

    /// <summary>
    /// A parsed value is written first, and the response is always the stored flag read back, so an
    /// input that parses to no value acts as a plain read.
    /// </summary>
    private string OnSetKioskMode(string? value)
    {
        var kioskMode = JsonHelper.FromJson<bool?>(value ?? string.Empty);
        if (kioskMode.HasValue)
            m_KeyValueStore.Receive(new BoolValue(kioskMode.Value));
        return JsonHelper.ToJson<BoolValue>(m_KeyValueStore.Receive());
    }

    private sealed class DeviceIdentity
    {
        private readonly string? m_DeviceId;
        private readonly string? m_DeviceName;

        public DeviceIdentity(string? deviceId, string? deviceName)
        {
            m_DeviceId = deviceId;
            m_DeviceName = deviceName;
        }

        public string? DeviceId => m_DeviceId;

        public string? DeviceName => m_DeviceName;
    }

    private sealed class AppVersionRequest
    {
        private readonly string? m_VersionNumber;
        private readonly string? m_ReleaseHash;

        public AppVersionRequest(string? versionNumber, string? releaseHash)
        {
            m_VersionNumber = versionNumber;
            m_ReleaseHash = releaseHash;
        }

        public string? VersionNumber => m_VersionNumber;

        public string? ReleaseHash => m_ReleaseHash;
    }

    /// <summary>
    /// Number receives the version and Name the build, in the order OnGetAppVersionInfo passes
    /// them.
    /// </summary>
    private class GetAppVersionInfoResult : IPayload, IDataContract
    {
        public GetAppVersionInfoResult(string number, string name)
        {
            Number = number;
            Name = name;
        }

        public string Number { get; }

        public string Name { get; }
    }
}
