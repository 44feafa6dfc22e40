/// <summary>
/// It hides the read-only members with settable ones, so the same implementation serves both views.
/// </summary>
internal interface IDeviceSettings : IDeviceSettingsReadOnly
{
    new string DeviceId { get; set; }
    new string DeviceName { get; set; }
    new string StartUrl { get; set; }
    new string StartupPath { get; set; }
    new bool ShouldClean { get; set; }
}
