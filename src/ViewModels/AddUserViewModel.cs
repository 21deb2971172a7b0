/*
 * Lets the user create a user or edit one, with an optional photo. Navigation parameters can turn
 * on edit mode and supply the user as Item2 of a customer and user pair. The photo command asks
 * whether to take or pick a picture, copies the result into the app cache and records its path on
 * User. Save stores the user and pops the page, and in edit mode it sends the user back in the
 * same pair shape. If the form is not validated, Save only shows a warning.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.Input;
using MasterLink.Entities.Enums;
using Microsoft.AppCenter.Crashes;
using Exception = System.Exception;
using Path = System.IO.Path;
using File = System.IO.File;
using PickOptions = Microsoft.Maui.Storage.PickOptions;
using FilePickerFileType = Microsoft.Maui.Storage.FilePickerFileType;
using FileSystem = Microsoft.Maui.Storage.FileSystem;
using MediaPicker = Microsoft.Maui.Media.MediaPicker;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Models;
using MasterLink.Interfaces;
using MasterLink.Models;

namespace MasterLink.ViewModels;

public partial class AddUserViewModel : BaseViewModel
{
    /// <summary>
    /// Stays false unless an EditPerson parameter arrives set to true, and it decides whether Save
    /// sends parameters back on Pop.
    /// </summary>
    private bool _isEditMode;
    private readonly IStorageManager _storageManager;
    private readonly IAlertDialogService _alertDialogService;
    
    [ObservableProperty]
    private User _user;

    [ObservableProperty]
    private bool _isValidated;

    public AddUserViewModel(INavigationService navigationService, IStorageManager storageManager,
        ISettingsService settingsService, IAlertDialogService alertDialogService) : base(navigationService, settingsService)
    {
        User = new User { };
        _storageManager = storageManager;
        _alertDialogService = alertDialogService;
    }
    
    public override void ViewAppeared()
    {
        DeviceName = settingsService.DeviceName;
        UserName = settingsService.UserName;
        base.ViewAppeared();
    }

    public override Task OnNavigatedTo(NavigationParameters parameters)
    {
        if (parameters.ContainsKey(NavigationParameterKeys.EditPerson))
        {
            _isEditMode = parameters.GetValue<bool>(NavigationParameterKeys.EditPerson);
        }

        if (parameters.ContainsKey(NavigationParameterKeys.Person))
        {
            var person = parameters.GetValue<Tuple<Customer, User>>(NavigationParameterKeys.Person);
            // Only the user half of the shared pair is read here, and the customer half is
            // ignored.
            User = person.Item2;
        }

        return base.OnNavigatedTo(parameters);
    }

    public override async Task OnNavigatingFrom(NavigationParameters parameters)
    {
        await base.OnNavigatingFrom(parameters);
        // Set after the base call, so leaving this page always uses modal navigation.
        parameters.UseModalNavigation = true;
    }

    [RelayCommand]
    private async Task SetUserPhoto()
    {
        // The left button means taking a photo, and any other result of the popup opens the picker
        // instead.
        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Notification, AppResources.DoYouWantTakePickPhoto,
                AppResources.TakePhoto, AppResources.PickPhoto) == PopupTwiceButtons.LeftButton)
        {
            await TakePhotoAsync();
        }
        else
        {
            await PickPhotoAsync();
        }
    }

    private async Task PickPhotoAsync()
    {
        try
        {
            var photo = await MediaPicker.PickPhotoAsync();
            await LoadPhotoAsync(photo);
        }
        catch (Exception ex)
        {
            // Any failure while picking or copying is reported to App Center and shown as a
            // generic message, so the command itself does not throw.
            Crashes.TrackError(ex);
            await ShowMessageAsync(AppResources.WrongMessage);
        }
    }

    private async Task TakePhotoAsync()
    {
        try
        {
            var photo = await MediaPicker.CapturePhotoAsync();
            await LoadPhotoAsync(photo);
        }
        catch (Exception ex)
        {
            // Camera and copy errors are handled the same way as in PickPhotoAsync.
            Crashes.TrackError(ex);
            await ShowMessageAsync(AppResources.WrongMessage);
        }
    }

    private async Task LoadPhotoAsync(FileResult photo)
    {
        // A null result means no photo was chosen, so nothing is copied and User is left
        // unchanged.
        if (photo is null) return;
        // The copy is named after the chosen file, and File.Create overwrites an earlier cached
        // file with the same name.
        var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
        // Both streams are disposed before the path is recorded, so the file is fully written when
        // User points to it.
        using (var stream = await photo.OpenReadAsync())
        using (var newStream = File.Create(newFile))
            await stream.CopyToAsync(newStream);
        
        // The path is set inside a delegate passed to the storage manager's Write rather than
        // being assigned directly.
        _storageManager.Write(() =>
        {
            User.ImageSourcePath = newFile;
        });
    }
    
    [RelayCommand]
    private async Task Back()
    {
        await navigationService.Pop();
    }

    [RelayCommand]
    private async Task Save()
    {
        if (IsValidated)
        {
            // The message is awaited before AddUser runs, so on desktop the save waits about 600
            // ms first.
            await ShowMessageAsync(AppResources.UserWasCreatedSuccessfully);
            _storageManager.AddUser(User);
            if (_isEditMode)
            {
                var navigationParameters = new NavigationParameters { UseModalNavigation = true };
                navigationParameters.Add(NavigationParameterKeys.EditPerson, true);
                // Null fills the customer slot, matching the pair shape that OnNavigatedTo reads.
                navigationParameters.Add(NavigationParameterKeys.Person, new Tuple<Customer, User>(null, _user));
                await navigationService.Pop(navigationParameters);
            }
            else
            {
                await navigationService.Pop();
            }
        }
        else
        {
            await _alertDialogService.ShowOkPopup(AppResources.Warning, ValidationResources.CommonValidationMessage, AppResources.Ok);
        }
    }
}
