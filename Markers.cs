/// <summary>
/// Marks a type that is sent as JSON.
/// </summary>
interface IDataContract { }

interface IDataMarker { }

interface IPayload { }

interface IRemoteItem { }

interface IStartupConfig { }

/// <summary>
/// The pairing state under both of its names.
/// </summary>
interface IRemoteConfig : IPairingState, IClientConfig { }

interface ICleanupOptions
{
    bool ShouldClean { get; }
}

/// <summary>
/// What the settings store of AppConfig hands out.
/// </summary>
interface IConfigMarker : IResultProvider<IDeviceSettingsReadOnly> { }

/// <summary>
/// The version the hosted page reports for itself, kept with the device settings.
/// </summary>
abstract class DeviceConfigBase
{
    public string VersionNumber { get; set; }
    public string ReleaseHash { get; set; }
}

enum Kind { }

enum Level { }

enum PrimaryKey : byte { }

enum SecondaryKey : byte { }

/// <summary>
/// A disk capability code as WMI reports it.
/// </summary>
enum DiskCapability : ushort { }

/// <summary>
/// An entry of the process settings; none are defined yet.
/// </summary>
sealed class ProcessSettingEntry { }
