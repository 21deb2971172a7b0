/*
 * Holds the state and helpers that the view models share. Bound properties drive the loading
 * overlay, the in-page toast banner and the header's user and device names. Navigation and view
 * lifecycle hooks are empty virtuals, except that ViewAppeared calls Subscribe and
 * ViewDisappearing calls Unsubscribe and clears PageName. ShowMessageAsync chooses the in-page
 * banner on desktop and a CommunityToolkit toast on other devices.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices;
using MasterLink.Enums;
using MasterLink.Interfaces;

namespace MasterLink.ViewModels;

public abstract partial class BaseViewModel : ObservableObject, INavigatedEvents, INavigatingEvents, IViewModel
{
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _toastMessage;

    [ObservableProperty]
    private bool _isToastMessageShowed;

    [ObservableProperty]
    private string _loadingText;

    [ObservableProperty]
    private string _userName;

    [ObservableProperty]
    private string _deviceName;

    [ObservableProperty]
    private PageEnum _pageName;

    /// <summary>
    /// Passed in by the constructor and used by subclasses for Pop and for reading the device and
    /// user names.
    /// </summary>
    protected INavigationService navigationService { get; }

    protected ISettingsService settingsService { get; }

    public BaseViewModel(INavigationService navigationService, ISettingsService settingsService)
    {
        this.navigationService = navigationService;
        this.settingsService = settingsService;
    }

    public virtual Task OnNavigatedTo(NavigationParameters parameters)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnNavigatedFrom(NavigationParameters parameters)
    {
        return Task.CompletedTask;
    }

    public virtual Task OnNavigatingFrom(NavigationParameters parameters)
    {
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task OpenMenu()
    {
        OpenSideMenu();
    }
    
    public void OpenSideMenu()
    {
        // If there is no main page or it has no parent window, the menu is left as it is.
        var mainWindow = Microsoft.Maui.Controls.Application.Current.MainPage?.GetParentWindow();
        if (mainWindow != null)
        {
            foreach (var child in mainWindow.GetVisualTreeDescendants())
            {
                // Only the first FlyoutPage found in the visual tree is changed, and the loop
                // stops there.
                if (child is FlyoutPage f)
                {
                    // An open flyout is closed and then opened again, so every call ends with the
                    // flyout presented.
                    if (f.IsPresented)
                    {
                        f.IsPresented = false;
                    }

                    f.IsPresented = true;
                    break;
                }
            }
        }
    }
    
    public async Task ShowMessageAsync(string message)
    {
        // Desktop shows the message through ToastMessage and IsToastMessageShowed, and other
        // idioms use a native short toast with font size 14.
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            await ShowToastAsync(message);
        }
        else
        {
            // The token is never cancelled here, so the toast runs for its full short duration.
            var cancellationTokenSource = new CancellationTokenSource();
            const ToastDuration duration = ToastDuration.Short;
            const double fontSize = 14;
            // Blank messages are skipped only on this path, while the desktop path shows whatever
            // it is given.
            if (!string.IsNullOrWhiteSpace(message))
            {
                await Toast.Make(message, duration, fontSize).Show(cancellationTokenSource.Token);
            }
        }
    }

    public void ShowLoading(string message)
    {
        // The message must not be null, and it is shown in upper case.
        LoadingText = message.ToUpper();
        IsLoading = true;
    }

    public void HideLoading()
    {
        LoadingText = string.Empty;
        IsLoading = false;
    }

    /// <summary>
    /// Display message for 600 milliseconds
    /// </summary>
    /// <param name="message">Message to display</param>
    private async Task ShowToastAsync(string message)
    {
        ToastMessage = message;
        IsToastMessageShowed = true;
        await Task.Delay(600);
        IsToastMessageShowed = false;
    }
    
    protected virtual void Subscribe()
    {
        
    }

    protected virtual void Unsubscribe()
    {
        
    }

    public virtual void ViewCreated()
    {
        
    }
    
    public virtual void ViewAppearing()
    {
        
    }

    public virtual void ViewAppeared()
    {
        // Overrides that refresh header data set it before calling this, so Subscribe runs after
        // those values are in place.
        Subscribe();
    }

    /// <summary>
    /// This is not virtual, so every view model unsubscribes here, pairing with Subscribe in
    /// ViewAppeared. A page that is gone is no longer the active page, so the device events it
    /// still receives are left to the page shown.
    /// </summary>
    public void ViewDisappearing()
    {
        Unsubscribe();
        // PageName goes back to its enum default so a page that has left no longer reports itself
        // as current.
        PageName = default;
    }

    public virtual void ViewDisappeared()
    {
        
    }

    public virtual void ViewDestroy(bool viewFinishing = true)
    {
        
    }

    public virtual void Prepare()
    {
        
    }

    /// <summary>
    /// Not virtual, and it finishes at once without doing any work.
    /// </summary>
    public Task InitializeAsync()
    {
        return Task.CompletedTask;
    }
}
