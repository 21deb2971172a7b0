/*
 * Base popup view model whose close command raises PopupClosed, with null event args, to any
 * subscribers.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MasterLink.Helpers;
using MasterLink.Interfaces;
using MasterLink.ViewModels;

namespace MasterLink.PopupModels.Base;

public class BasePopupModel : BaseViewModel
{
    public event EventHandler PopupClosed;
    public ICommand ClosePopupCommand
    {
        // The getter builds a new command on every read, so each binding that reads the property
        // gets its own instance.
        get => SingleExecutionCommand.FromFunc(ExecuteClosePopupCommandAsync, 20);
    }

    public BasePopupModel(Burkus.Mvvm.Maui.INavigationService navigationService, ISettingsService settingsService) : base(navigationService, settingsService)
    {
    }

    private async Task ExecuteClosePopupCommandAsync()
    {
        // With no subscribers, the null-conditional call makes closing do nothing.
        PopupClosed?.Invoke(this, null);
    }
}
