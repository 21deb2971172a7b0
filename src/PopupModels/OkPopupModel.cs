/*
 * Popup model with no members of its own, relying on the inherited close command and event.
 */
using MasterLink.Interfaces;
using MasterLink.PopupModels.Base;

namespace MasterLink.PopupModels;

public class OkPopupModel : BasePopupModel
{
    public OkPopupModel(Burkus.Mvvm.Maui.INavigationService navigationService, ISettingsService settingsService) : base(navigationService, settingsService)
    {
    }
}
