/*
 * Chooses English on the settings page and checks that the localization manager, the default UI
 * culture, the stored preference and the menu titles follow it. It also checks that a restart on
 * the same data folder applies the stored language again.
 */
using System.Globalization;
using LocalizationResourceManager.Maui;
using MasterLink.ApplicationResources;
using MasterLink.Interfaces;
using MasterLink.ViewModels.Flyouts;
using MasterLink.Views.Flyouts;

namespace MasterLink.Tests;

public class SettingsTests
{
    [Fact]
    public async Task Choosing_the_language_switches_the_culture_saves_it_and_retitles_the_menu()
    {
        var app = TestApp.Start();
        var settings = await app.Choose<SettingsViewModel>(typeof(SettingsPage));
        Assert.Equal("English", settings.SelectedLanguage.LanguageName);
        Assert.Equal(new[] { "en" }, settings.Languages.Select(l => l.LanguageCode));
        var menu = (FlyoutMenuViewModel)app.Flyout.Flyout.BindingContext;
        // The title is spoiled and the culture set elsewhere, so the checks below can only pass if
        // choosing the language resets them.
        menu.MenuItems[0].Title = "-";
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de");

        var page = app.Detail;
        await app.Ui(() =>
        {
            var picker = page.FindByName<Picker>("LanguagePicker");
            // Going through -1 makes setting index 0 a change, even when English was already
            // selected.
            picker.SelectedIndex = -1;
            picker.SelectedIndex = 0;
            return true;
        });

        Assert.Equal("en", app.Host.Services.GetRequiredService<ILocalizationResourceManager>().CurrentCulture.Name);
        Assert.Equal("en", CultureInfo.DefaultThreadCurrentUICulture.Name);
        Assert.True(Preferences.ContainsKey(nameof(ISettingsService.CurrentLanguage)));
        Assert.Equal(AppResources.Devices, menu.MenuItems[0].Title);

        // Start itself restores the stored language, before any page is chosen.
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("de");
        TestApp.Start(app.DataFolder);
        Assert.Equal("en", CultureInfo.DefaultThreadCurrentUICulture.Name);
    }
}
