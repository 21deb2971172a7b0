/*
 * Popup model that keeps entered text in InputString, which raises no change notifications, and an
 * IsValidated flag that notifies bindings and starts true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MasterLink.Interfaces;
using MasterLink.PopupModels.Base;

namespace MasterLink.PopupModels;

public partial class InputPopupModel : BasePopupModel
{
    [ObservableProperty]
    private bool _isValidated = true;

    public string InputString { get; set; }

    public InputPopupModel(Burkus.Mvvm.Maui.INavigationService navigationService, ISettingsService settingsService) : base(navigationService, settingsService)
    {
    }

}
