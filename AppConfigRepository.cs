/*
 * Binds the AppConfig type to a repository over the "StandardSettings" key, passing null as the
 * base constructor's second argument.
 */
using SelmeNex.Domain.Interfaces;

internal sealed class AppConfigRepository : ConfigRepositoryBase<SelmeNex.Domain.Interfaces.AppConfig, IDeviceSettingsReadOnly>, IResultStream<SelmeNex.Domain.Interfaces.AppConfig, IDeviceSettingsReadOnly>, IResultProvider<IDeviceSettingsReadOnly>, IConfigMarker
{
    public AppConfigRepository() : base("StandardSettings", null)
    {
    }
}
