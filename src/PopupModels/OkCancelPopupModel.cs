/*
 * Popup model that adds nothing to the base, so it closes only through the inherited command and
 * PopupClosed event.
 */
using MasterLink.Interfaces;
using MasterLink.PopupModels.Base;

namespace MasterLink.PopupModels;

public class OkCancelPopupModel : BasePopupModel
{
    public OkCancelPopupModel(Burkus.Mvvm.Maui.INavigationService navigationService, ISettingsService settingsService) : base(navigationService, settingsService)
    {
    }
}
