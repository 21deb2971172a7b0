/*
 * Flyout host view model that only hands the navigation and settings services to its base class.
 */
using Burkus.Mvvm.Maui;
using MasterLink.Interfaces;

namespace MasterLink.ViewModels.Flyouts
{
    public class FlyoutViewModel : BaseViewModel
    {
        public FlyoutViewModel(INavigationService navigationService, ISettingsService settingsService)
            : base (navigationService, settingsService)
        { }
    }
}
