/*
 * Builds and keeps the flyout menu, where each entry pairs a localized title with a page type.
 * Construction stores a fresh root id in settings, clears the stored root node items, subscribes
 * to language-change messages and fills the menu with seven entries, with the first one
 * preselected. The generated command for SwitchFlyoutDetailPage marks the chosen entry and asks
 * the navigation service to swap the detail page. The language subscription is dropped in
 * ViewDisappeared, so titles stop following language changes once the view is gone.
 */
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LocalizationResourceManager.Maui;
using MasterLink.ApplicationResources;
using MasterLink.Interfaces;
using MasterLink.Messages;
using MasterLink.Views.Flyouts;
using MenuItem = MasterLink.Models.MenuItem;

namespace MasterLink.ViewModels.Flyouts;

public partial class FlyoutMenuViewModel : BaseViewModel
{
    #region Private Fields

    private readonly ILocalizationResourceManager _resourceManager;
    private readonly IStorageManager _storageManager;

    #endregion

    public FlyoutMenuViewModel (INavigationService navigationService, ISettingsService settingsService, ILocalizationResourceManager resourceManager, IStorageManager storageManager)
        : base(navigationService, settingsService)
    {
        _resourceManager = resourceManager;
        _storageManager = storageManager;

        settingsService.RootId = Guid.NewGuid().ToString();
        _storageManager.ClearRootNodeItems();

        // The handler is removed again in ViewDisappeared. Until then, every LanguageMessage sent
        // on the default messenger rewrites the menu titles.
        WeakReferenceMessenger.Default.Register<LanguageMessage>(this, ChangeTitlesHandler);

        // The list is assigned to the backing field, so no change notification is raised here. The
        // order of the entries is the order the menu shows.
        _menuItems = new List<MenuItem>
        {
            new()
            {
                // Id is taken from the AppResources string at construction, and it is never
                // rewritten by ChangeTitlesHandler. Because of that it stays a stable key for
                // selection after the titles change language.
                Id = AppResources.Devices,
                Title = _resourceManager[nameof(AppResources.Devices)],
                TargetType = typeof(DevicesPage),
                IsSelected = true
            },
            new()
            {
                Id = AppResources.Customers,
                Title = _resourceManager[nameof(AppResources.Customers)],
                TargetType = typeof(CustomersPage)
            },
            new()
            {
                Id = AppResources.Users,
                Title = _resourceManager[nameof(AppResources.Users)],
                TargetType = typeof(UsersPage)
            },
            new()
            {
                Id = AppResources.Build,
                Title = _resourceManager[nameof(AppResources.Build)],
                TargetType = typeof(BuildPage)
            },
            new()
            {
                Id = AppResources.Measurements,
                Title = _resourceManager[nameof(AppResources.Measurements)],
                TargetType = typeof(MeasurementsPage)
            },
            new()
            {
                Id = AppResources.LoggerData,
                Title = _resourceManager[nameof(AppResources.LoggerData)],
                TargetType = typeof(LoggerDataPage)
            },
            new()
            {
                Id = AppResources.Settings,
                Title = _resourceManager[nameof(AppResources.Settings)],
                TargetType = typeof(SettingsPage)
            }
        };
    }

    public override void ViewDisappeared()
    {
        WeakReferenceMessenger.Default.Unregister<LanguageMessage>(this);

        base.ViewDisappeared();
    }

    #region Private Methods

    /// <summary>
    /// CommunityToolkit generates SwitchFlyoutDetailPageCommand from this method, and the view
    /// binds to that command.
    /// </summary>
    [RelayCommand]
    private void SwitchFlyoutDetailPage (MenuItem menuItem)
    {
        // A null parameter changes no selection and triggers no navigation.
        if (menuItem is null)
            return;

        // Every entry is cleared first, then entries whose Id matches are set. If no Id matches,
        // nothing stays selected, but navigation still happens below.
        foreach (var item in _menuItems)
        {
            item.IsSelected = false;

            if (item.Id == menuItem.Id)
                item.IsSelected = true;
        }

        navigationService.SwitchFlyoutDetail(menuItem.TargetType);
    }

    /// <summary>
    /// Entries are matched by TargetType rather than Id. Titles are read from the AppResources
    /// properties rather than through _resourceManager as in the constructor. An entry whose page
    /// type is not listed keeps its old title.
    /// </summary>
    private void ChangeTitlesHandler (object recipient, LanguageMessage message)
    {
        foreach (var item in MenuItems)
        {
            if (item.TargetType == typeof(DevicesPage))
            {
                item.Title = AppResources.Devices;
            }
            else if (item.TargetType == typeof(UsersPage))
            {
                item.Title = AppResources.Users;
            }
            else if (item.TargetType == typeof(CustomersPage))
            {
                item.Title = AppResources.Customers;
            }
            else if (item.TargetType == typeof(BuildPage))
            {
                item.Title = AppResources.Build;
            }
            else if (item.TargetType == typeof(MeasurementsPage))
            {
                item.Title = AppResources.Measurements;
            }
            else if (item.TargetType == typeof(LoggerDataPage))
            {
                item.Title = AppResources.LoggerData;
            }
            else if (item.TargetType == typeof(SettingsPage))
            {
                item.Title = AppResources.Settings;
            }
        }
    }

    #endregion

    #region -- Public properties --

    /// <summary>
    /// Generates the public MenuItems property with change notification around this field.
    /// </summary>
    [ObservableProperty]
    private List<MenuItem> _menuItems;

    #endregion
}
