/// <summary>
/// This is the read-only view of the settings, yet ShouldCleanSafe is still writable through it.
/// </summary>
public interface IDeviceSettingsReadOnly
{
    string DeviceId { get; }
    string DeviceName { get; }
    string StartUrl { get; }
    string StartupPath { get; }
    bool ShouldClean { get; }
    bool ShouldCleanSafe { get; set; }
}
