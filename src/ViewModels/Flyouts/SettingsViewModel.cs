/*
 * Lets the user pick the app language from the list the data service supplies, saving the choice
 * in settings and switching the localization culture at once. ViewAppeared must run before
 * ChooseLanguage, because it fills Languages and sets SelectedLanguage from the stored language
 * code.
 */
using MasterLink.Interfaces;
using MasterLink.Entities.Models;
using Burkus.Mvvm.Maui;
using Microsoft.Maui.Controls;
using MasterLink.Messages;
using CommunityToolkit.Mvvm.Messaging;
using LocalizationResourceManager.Maui;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MasterLink.ViewModels.Flyouts
{
    public partial class SettingsViewModel : BaseViewModel
    {
        private IDataService _dataService;
        /// <summary>
        /// Resolved from the MAUI service container when the view model is created, so MainPage and
        /// its Handler must already exist at that point.
        /// </summary>
        private readonly ILocalizationResourceManager _resourceManager = (ILocalizationResourceManager)Application.Current.MainPage.Handler.MauiContext.Services.GetService(typeof(ILocalizationResourceManager));

        [ObservableProperty]
        private Language _selectedLanguage;

        [ObservableProperty]
        private List<Language> _languages;

        [ObservableProperty]
        private string _languageName;


        public SettingsViewModel(
            INavigationService navigationService,
            IDataService dataService,
            ISettingsService settingsService) : base(navigationService, settingsService)
        {
            this._dataService = dataService;
        }

        public override void ViewAppeared()
        {
            Languages = new List<Language>();

            var languages = _dataService.GetLanguages();
            var languageAsCode = settingsService.CurrentLanguage;
            // The stored code must match one of the returned languages. Otherwise currentLanguage
            // is null and reading its LanguageName on the next line fails.
            var currentLanguage = languages.FirstOrDefault(i => i.LanguageCode.Equals(languageAsCode));

            LanguageName = currentLanguage.LanguageName;

            Languages = languages;
            SelectedLanguage = currentLanguage;

            base.ViewAppeared();
        }

        public void ChooseLanguage()
        {
            LanguageName = SelectedLanguage.LanguageName;
            settingsService.CurrentLanguage = SelectedLanguage.LanguageCode;
            _resourceManager.CurrentCulture = new CultureInfo(SelectedLanguage.LanguageCode);
            // Broadcast so other screens can react to the culture change. WeakReferenceMessenger
            // does not keep its recipients alive.
            WeakReferenceMessenger.Default.Send(new LanguageMessage(this));
        }
    }
}
