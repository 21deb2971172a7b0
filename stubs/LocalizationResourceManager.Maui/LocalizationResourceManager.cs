// Stand-in for the LocalizationResourceManager.Maui package: looks texts up in the resources added
// to it under the current culture; setting the culture switches the UI culture of the app and,
// with RestoreLatestCulture, is saved in Preferences and restored when the app starts again.
using System.Globalization;
using System.Resources;

namespace LocalizationResourceManager.Maui;

public static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder UseLocalizationResourceManager(this MauiAppBuilder builder, Action<ILocalizationSettings> configure)
    {
        var manager = new LocalizationResourceManager();
        configure(manager);
        manager.Start();
        builder.Services.AddSingleton<ILocalizationResourceManager>(manager);
        return builder;
    }
}

public interface ILocalizationSettings
{
    void AddResource(ResourceManager resource);

    void RestoreLatestCulture(bool restore);

    void InitialCulture(CultureInfo culture);
}

public interface ILocalizationResourceManager
{
    string this[string text] { get; }

    CultureInfo CurrentCulture { get; set; }
}

internal sealed class LocalizationResourceManager : ILocalizationResourceManager, ILocalizationSettings
{
    private const string CultureKey = "LocalizationResourceManager.CurrentCulture";

    private readonly List<ResourceManager> _resources = new();
    private bool _restoreLatestCulture;
    private CultureInfo _initialCulture = CultureInfo.CurrentUICulture;
    private CultureInfo _currentCulture;

    public string this[string text] =>
        _resources.Select(r => r.GetString(text, CurrentCulture)).FirstOrDefault(s => s != null) ?? text;

    /// <summary>
    /// Setting the culture raises no change notification here, unlike the package, whose manager
    /// notifies its bindings so that translated texts update.
    /// </summary>
    public CultureInfo CurrentCulture
    {
        get => _currentCulture;
        set
        {
            _currentCulture = value;
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = value;
            if (_restoreLatestCulture)
            {
                Preferences.Set(CultureKey, value.Name);
            }
        }
    }

    public void AddResource(ResourceManager resource) => _resources.Add(resource);

    public void RestoreLatestCulture(bool restore) => _restoreLatestCulture = restore;

    public void InitialCulture(CultureInfo culture) => _initialCulture = culture;

    internal void Start()
    {
        var saved = _restoreLatestCulture ? Preferences.Get(CultureKey, null) : null;
        CurrentCulture = saved is null ? _initialCulture : new CultureInfo(saved);
    }
}
