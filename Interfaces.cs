using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelmeNex.Domain.Interfaces;
using SelmeNex.Domain.Interfaces.Remote;
using RenbeNex.Contracts;
using Quobject.SocketIoClientDotNet.Client;
using Rssdp;
using StructureMap;

internal interface IStateProvider {
    IServiceState GetState();
}

internal interface IResettable {
    void Reset();
}

internal interface IServiceState {
    bool IsActive();
    object GetData();
    void Clear();
}

internal interface IClientConfig {
    bool IsParied { get; set; }
    string RemoteUrl { get; set; }
    string SecondaryRemoteUrl { get; set; }
    DateTime? LastPairedDate { get; set; }
    string PreparedWith { get; set; }
    string StartUrl { get; set; }
    string StartupPath { get; set; }
}

internal interface IPasswordCheck {
    Task<bool> CheckPasswordAsync(string password);
}

internal interface IDeviceWatcher {
    IObservable<PipeMessage> Watch();
    IObservable<IPasswordCheck> Watch(string name);
}

internal interface IRemoteSession {
    void SaveTestPackage(TestPackage testPackage, string downloadedTestPackageLocation);
    void Initialize(bool testDownloaded);
    Task<bool> UploadTestPackage(TestPackage testPackage);
    Task<bool> ApplyLockDown(LockDownBrowserMsg data);
    Task<bool> ApplySecondaryRemote(SecondaryRemoteInfoMsg data, string remoteId);
    void PublishOutputLines(string message);
    void PushStatus(ISocketSubscription subscription);
    void UpdateRemoteUrl(string url);
    void ResetRemoteSession();
}

internal interface IDiscoveryFeed {
    IObservable<IPasswordCheck> Discover(string name);
}

internal interface IStringSetting {
    string GetChannelName();
    void SetChannelName(string name);
    void Publish(string value, bool flag);
    void Subscribe(Action<string, bool> handler);
}

internal interface IDeviceDiscovery {
    IObservable<DiscoveredSsdpDevice> SearchDevices(string searchTarget);
}

internal interface ISerializerProvider {
    ISerializer GetSerializer();
}

internal enum PairingState {
    Discovery = 0,
    Handshaking = 1,
    UnPaired = 2,
    Paired = 3,
    Preparing = 4,
    Prepared = 5,
    Reconciling = 6,
    Reconciled = 7,
}

internal interface ITestPackageInfo {
    string DeviceId { get; }
    string DeviceName { get; }
    string StartUrl { get; }
    string StartupPath { get; }
    bool ShouldClean { get; }
    bool ShouldCleanSafe { get; set; }
}

internal interface IMutableTestPackageInfo : ITestPackageInfo {
    new string DeviceId { get; set; }
    new string DeviceName { get; set; }
    new string StartUrl { get; set; }
    new string StartupPath { get; set; }
    new bool ShouldClean { get; set; }
}

internal interface IEnvironmentInfo {
    string GetMachineName();
    string GetUserName();
    string GetDomainName();
    string GetOsVersion();
    string GetDeviceId();
}

internal interface IValueSource<T> {
    T GetValue();
}

internal interface ICallbackSource<TIn, TOut> : IValueSource<TOut> {
    void Subscribe(Action<TIn> callback);
    string GetName();
}

internal interface IStringTransformer {
    string Transform(string value, Action<string> onChanged);
}

public partial interface IForm : IDisposable {
    void Close();
    DialogResult ShowDialog(IWin32Window window);
}

internal interface IUserInfo {
    string GetUserName();
    string GetDisplayName();
}

public interface IWindowManager {
    void Start(Action<string> onMessage, bool showWindow, bool topMost);
    void Start(bool showWindow, bool topMost, Action[] actions);
    void SetMainForm(IForm form);
    IForm GetMainForm();
}

internal interface IContainerSetup {
    string GetName();
    void Register(IRegistry registry);
    IDisposable Build(IContainer container, bool isService, bool isInteractive);
    void Run(IFormFactory formFactory, IForm form);
}

internal interface IBackgroundLauncher {
    void LaunchHidden();
}

internal interface IStringProperty {
    string BuildStartupUrl();
    string AppendStartupPath(string path);
}

internal partial interface IBatteryMonitor {
    void AddStatusChanged(EventHandler<BatteryStatus> handler);
    void RemoveStatusChanged(EventHandler<BatteryStatus> handler);
}

public partial interface IApiHandler {
    void AddRequestReceived(EventHandler<ApiHandlerEventArgs> handler);
    void RemoveRequestReceived(EventHandler<ApiHandlerEventArgs> handler);
    string GetName();
    bool CanHandle(string action);
    Task<string> HandleAsync(string action, string data);
}

internal interface IApiClient {
    void Attach(IPackageManager packageManager);
    void Attach(IApiHandler handler);
    Task<string> SendAsync(string action, string data);
    void AddClosed(EventHandler handler);
    void RemoveClosed(EventHandler handler);
    IObservable<string> GetMessages();
    Control GetControl();
    object Invoke(Delegate method);
    void Close();
    void SetVisible(bool visible);
    IObservable<string> GetMessages(string channel);
    IObservable<string> RemoveClosed();
    IObservable<bool> GetLoaded();
}

internal interface IScope : IDisposable {
    void Complete();
}

internal interface IConnectionFactory {
    IApiClient Create(string url, string name);
}

internal interface IDialogForm : IForm, IDisposable {
    DialogResult ShowDialog();
    bool IsConfirmed();
}

internal interface IRunnable {
    void Run();
}

internal partial interface IHttpClientProvider {
    HttpClient GetClient();
}

public partial interface IFormFactory {
    TForm CreateFormWithArgs<TForm>(IReadOnlyDictionary<string, object> args) where TForm : IForm;
    void RunForm(IForm form);
    void CreateForm();
}

internal interface IFlagSetter {
    void SetFlag(bool value);
}

internal interface IConfigForm : IForm, IDisposable {
    string GetRemoteUrl();
    string GetSecondaryRemoteUrl();
    string GetStartupPath();
}

internal interface IRequestContext {
    DeviceItem GetRequest();
    void Accept();
    void Reject();
}

internal interface ISocketConnection : IDisposable {
    event EventHandler Connected;
    event EventHandler<Exception> Error;
    event EventHandler Disconnected;
    bool IsConnected { get; }
    Task<bool> TestIsActive();
}

internal interface IConnectionEvents {
    void AddRequest(EventHandler<IRequestContext> handler);
    void RemoveRequest(EventHandler<IRequestContext> handler);
}

internal interface IEventSource {
    object Invoke(Delegate method);
}

internal interface ISocketEmitter {
    void OnWithAck(string eventName, Action<IAck, object> handler);
    void EmitWithAck(string eventName, IAck ack, object[] args);
    void Open();
}

internal partial interface ISocketClient : ISocketEmitter {
    void Close();
}

internal interface IPolicyCollection {
    bool IsEnabled();
    void SetEnabled(bool enabled);
    void Apply(DeviceItem[] policies);
    void Revert(DeviceItem[] policies);
}

internal interface IKeyboardLayoutService {
    void AddKeyboardChanged(EventHandler<string> handler);
    void RemoveKeyboardChanged(EventHandler<string> handler);
    KeyboardLayout GetLayout(string code);
    KeyboardLayout[] GetLayouts();
    string GetActiveLayoutCode();
    bool SetLayout(string id);
}

internal interface IObservableValue {
    IObservable<BoolValue> Observe();
    BoolValue GetCurrent();
    void SetValue(BoolValue value);
}

internal interface IEventRegistry {
    void AddUpdated(EventHandler<IMetricsSnapshot> handler);
    void RemoveUpdated(EventHandler<IMetricsSnapshot> handler);
    void AddUpdated(EventHandler<IIntSnapshot> handler);
    void RemoveUpdated(EventHandler<IIntSnapshot> handler);
}

internal partial interface IStartable {
    void Stop();
}

internal interface IMetricsSnapshot : IStartable {
    int GetProcessorCount();
    uint GetMemoryLoad();
    uint GetTotalMemory();
    uint GetAvailableMemory();
    uint GetPageSize();
    UIntPtr GetHandle();
}

internal interface IIntSnapshot : IStartable {
    int GetProcessId();
    long GetWorkingSet();
    long GetPrivateMemory();
    int GetThreadCount();
    int GetHandleCount();
    int GetProcessorUsage();
    UIntPtr GetHandle();
}

internal interface IProcessSettings {
    bool IsEnabled();
    void IsEnabled(bool enabled);
    void IsEnabled(ProcessSettingEntry item);
    void Remove(ProcessSettingEntry item);
}

internal interface IProcessStarter {
    Process StartProcess(ProcessStartInfo startInfo);
    Process CurrentProcess();
    string[] GetCommandLineArgs();
}

internal interface IReconcilable {
    void Reconcile();
    void Cancel();
}

internal interface IRegistryReader {
    string GetValue(string name);
    bool GetValue(string key, string name);
}

internal interface IPackageDownloader {
    void Download(DownloadRequest source);
    Task Download(string url, string path, Action<float> progress, CancellationToken cancellationToken, DownloadOptions options);
    Task<string> Download(string url, string path, Action<float> progress, CancellationToken cancellationToken);
    bool IsBusy();
}

internal interface IPackageInfo {
    void Load();
    string GetId();
    string GetPath();
    void Delete();
}

internal interface IPackageManager : IPackageInfo {
    Task<string> Prepare(string id, string url);
    void Prepare(string id, string url, string password);
}

internal interface IProxyCredentialsSetter {
    void SetCredentials(ICredentials credentials);
}

internal interface IIdentityProvider {
    string GetValue();
}

internal interface IProgressForm : IForm, IDisposable {
    void SetStatus(string status);
    void SetStatus(string status, string detail, Action onCancel, TimeSpan? timeout);
}

internal interface INullableKeyProvider {
    VirtualMachineKind? GetKey();
}

public interface IRemoteEvents {
    void AddMessage(EventHandler<string> handler);
    void RemoveMessage(EventHandler<string> handler);
    void AddError(EventHandler<string> handler);
    void RemoveError(EventHandler<string> handler);
    void AddMessage(EventHandler<HasRegisteredArgs> handler);
    void RemoveMessage(EventHandler<HasRegisteredArgs> handler);
    void AddHasRegisteredChanged(EventHandler handler);
    void RemoveHasRegisteredChanged(EventHandler handler);
    void AddMessage();
    void RemoveMessage();
}

internal interface ICredentialsProvider {
    void ApplyCredentials(ICredentials credentials);
    Task<ICredentials> GetCredentialsAsync();
}

public interface IRoutingTable {
    IHandler<bool> RestartFlag();
    IHandler<bool> CleanupFlag();
    IFlagsCollection this[string name] { get; }
}

public interface IHandler<T> {
    void SetValue(T value);
    void LoadFromJson(string json);
}

public interface IFlagsCollection {
    IHandler<bool> DisableTaskManager();
    IHandler<bool> DisableLockWorkstation();
    IHandler<bool> DisableChangePassword();
    IHandler<bool> DisableLogoff();
    IHandler<bool> HideUserSwitching();
}

public interface IResetable {
    void SaveAll();
    void SaveEntry(string name);
    void RestoreEntry(string name);
    void RestoreAll();
}

internal interface ICredentialsValidator : ICredentialsProvider {
    Task<bool> CanHandleChallenge(string challenge);
    Task<bool> CanHandleStatus(HttpStatusCode statusCode);
    TimeSpan ConnectionTimeout();
}

internal interface IEmitContext {
    string GetEventName();
    void Reply(object[] args);
}

internal interface ISocketSubscription : IDisposable {
    IObservable<IEmitContext> Listen(string eventName);
    Task<object[]> Listen(string eventName, object[] args);
}

internal interface IUnicastAddressSource {
    IEnumerable<UnicastAddress> UnicastAddresses();
}

internal interface ISocketCloser : IDisposable {
    void PublishLines(string lines);
}
