using System;
using System.IO;
using Newtonsoft.Json;
using SelmeNex.Domain.Interfaces;
using SelmeNex.Domain.Interfaces.Remote;

/// <summary>
/// A settings section kept as a JSON file in the program's data folder. The loaded object is kept,
/// so every caller sees the same instance; Subscribe changes it and saves it.
/// </summary>
internal abstract class ConfigRepositoryBase<TItem, TResult> where TItem : class, TResult, new()
{
    /// <summary>
    /// The program's data folder: SELMENEX_DATA when set, else SelmeNex in the user's local data.
    /// </summary>
    public static string DataFolder { get; set; } = Environment.GetEnvironmentVariable("SELMENEX_DATA")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelmeNex");

    private readonly string section;
    private readonly object sync = new object();
    private TItem item;
    private bool loaded;

    protected ConfigRepositoryBase(string section, TItem defaults)
    {
        this.section = section;
        item = defaults;
    }

    public string FilePath => Path.Combine(DataFolder, section + ".json");

    public string GetName() => section;

    public TResult GetResult() => Load();

    public void Subscribe(Action<TItem> change)
    {
        lock (sync)
        {
            var current = Load();
            change(current);
            Save(current);
        }
    }

    /// <summary>
    /// A missing or unreadable file gives the shipped settings or the defaults, saved at once, so
    /// values drawn when the item is made (the device id) are kept.
    /// </summary>
    private TItem Load()
    {
        lock (sync)
        {
            if (loaded)
                return item;
            loaded = true;
            try
            {
                // The settings shipped beside the program are the start of a first run.
                var path = File.Exists(FilePath) ? FilePath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", section + ".json");
                if (File.Exists(path))
                    item = JsonConvert.DeserializeObject<TItem>(File.ReadAllText(path));
                if (path != FilePath && item != null)
                    Save(item);
            }
            catch (Exception e)
            {
                ("Could not read the settings file " + FilePath).LogError(e);
            }
            if (item == null)
            {
                item = new TItem();
                Save(item);
            }
            return item;
        }
    }

    private void Save(TItem value)
    {
        try
        {
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
        catch (Exception e)
        {
            ("Could not save the settings file " + FilePath).LogError(e);
        }
    }
}

/// <summary>
/// The AppConfig store as the remote client reads it.
/// </summary>
internal sealed class DeviceInfoProvider
{
    private readonly AppConfigRepository repository;

    public DeviceInfoProvider(AppConfigRepository repository)
    {
        this.repository = repository;
    }

    public IDeviceSettingsReadOnly Config() => repository.GetResult();
}

internal interface IRemoteSettingsProvider
{
    IClientConfig Config();
}

/// <summary>
/// The RemoteClientConfig store, kept in the "RemoteSettings" section.
/// </summary>
internal sealed class StateStore : ConfigRepositoryBase<RemoteClientConfig, IRemoteConfig>, IRemoteSettingsProvider, ICallbackSource<RemoteClientConfig, IClientConfig>
{
    public StateStore() : base("RemoteSettings", null)
    {
    }

    public IClientConfig Config() => GetResult();

    public IClientConfig GetValue() => GetResult();
}

internal static class CallbackSourceExtensions
{
    public static void ConfigAndSave<TIn, TOut>(this ICallbackSource<TIn, TOut> source, Action<TIn> change)
    {
        source.Subscribe(change);
    }
}
