/*
 * Lets the user fetch a log from the connected device, load one from a text file, share it as a
 * file, or clear it. The text is kept in Log, and DataState is Empty when no log is held and Idle
 * once one is loaded. Fetching takes two steps: GetData sends the request and shows a loading
 * indicator, then the device manager's LogsFromDeviceRecieved event delivers the text. ShareFile
 * writes Log to a file named by AppResources.Log in local application data, and Clear deletes that
 * same file. UI work is posted to the main thread with Device.BeginInvokeOnMainThread.
 */
using Burkus.Mvvm.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MasterLink.ApplicationResources;
using MasterLink.Interfaces;
using MasterLink.Entities.Responses;
using Microsoft.AppCenter.Crashes;

namespace MasterLink.ViewModels.Flyouts;

public partial class LoggerDataViewModel : BaseViewModel
{
    #region Private Fields

    private readonly IAlertDialogService _alertDialogService;
    private readonly IDeviceManager _deviceManager;

    #endregion

    public LoggerDataViewModel(INavigationService navigationService, ISettingsService settingsService, IAlertDialogService alertDialogService, IDeviceManager deviceManager)
        : base(navigationService, settingsService)
    {
        _alertDialogService = alertDialogService;
        _deviceManager = deviceManager;

        DataState = Enums.DataState.Empty;
        DeviceName = settingsService.DeviceName;
        UserName = settingsService.UserName;
        // A successful fetch is delivered only through this event. GetData itself acts only when
        // the request fails.
        _deviceManager.LogsFromDeviceRecieved += DeviceManagerOnLogsFromDeviceRecieved;
    }

    #region Private Methods

    [RelayCommand]
    private async Task GetData()
    {
        // When no device is connected, the user gets a message and no request is sent.
        if (!_deviceManager.IsDeviceConnected())
        {
            await ShowMessageAsync(AppResources.CanNotFindDevice);
            return;
        }

        // The lambda is posted and GetData returns at once, so the command's task completes before
        // the device answers.
        Device.BeginInvokeOnMainThread(async () =>
        {
            ShowLoading(AppResources.Getting);
            var response = await _deviceManager.GetLogsFromDeviceAsync();
            // Only a failure is handled here. On success the loading indicator stays up until
            // DeviceManagerOnLogsFromDeviceRecieved hides it.
            if (!response.IsSuccess)
            {
                await ShowMessageAsync(response.Message);
                HideLoading();
            }
        });
    }

    /// <summary>
    /// Hides the loading indicator and shows a message for both outcomes. A failed response leaves
    /// Log and DataState untouched.
    /// </summary>
    private void DeviceManagerOnLogsFromDeviceRecieved(object sender, Response<string> response)
    {
        Device.BeginInvokeOnMainThread(async () =>
            {
                HideLoading();
                if (response.IsSuccess)
                {
                    DataState = Enums.DataState.Idle;
                    Log = response.Result;
                }

                await ShowMessageAsync(response.IsSuccess ? AppResources.LogReceivedSuccessfully : AppResources.SomethingWrong);
            }
        );
    }

    [RelayCommand]
    private async Task ShareFile()
    {
        // Null or empty Log counts as nothing to share.
        if (string.IsNullOrEmpty(Log))
        {
            await ShowMessageAsync(AppResources.NoAnyDataToShare);
            return;
        }

        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var isFileExists = File.Exists(Path.Combine(folderPath, AppResources.Log));
        if (isFileExists)
        {
            // Buttons are passed as Cancel then Ok, so LeftButton means Cancel. Any other result
            // goes on and overwrites the file.
            if (await _alertDialogService.ShowOkCancelPopup(AppResources.Notification, AppResources.FileExistOverwrite,
                    AppResources.Cancel, AppResources.Ok) == Entities.Enums.PopupTwiceButtons.LeftButton)
                return;
        }

        var localFile = Path.Combine(folderPath, AppResources.Log);
        // WriteAllText replaces any existing content of the file.
        File.WriteAllText(localFile, Log);

        await Share.RequestAsync(new ShareFileRequest
        {
            Title = AppResources.File,
            File = new ShareFile(localFile)
        });
    }

    [RelayCommand]
    private async Task OpenFile()
    {
        // Unlike ShareFile, only an explicit RightButton (Ok) goes ahead, so any other result also
        // aborts.
        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.AllDataWillBeDeleted,
                AppResources.Cancel, AppResources.Ok) != Entities.Enums.PopupTwiceButtons.RightButton)
            return;

        // The current log is discarded before picking. If the user dismisses the picker, Log
        // therefore stays empty.
        Log = string.Empty;
        DataState = Enums.DataState.Empty;

        Device.BeginInvokeOnMainThread(async () =>
        {
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.iOS, new[] { "public.text" } }, //UTType values
                { DevicePlatform.Android, new[] { "text/plain" } },
                { DevicePlatform.WinUI, new[] { ".txt" } }
            });

            var options = new PickOptions
            {
                PickerTitle = AppResources.PleaseSelectFile,
                FileTypes = customFileType
            };

            try
            {
                var result = await FilePicker.PickAsync(options);
                // A null result means the picker was dismissed, and no message is shown in that
                // case.
                if (result != null)
                {
                    var data = File.ReadAllText(result.FullPath);

                    // A whitespace-only file is reported as damaged, and DataState stays Empty.
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        DataState = Enums.DataState.Idle;
                        Log = data;
                        await ShowMessageAsync(AppResources.FileLoadedSuccessfully);
                    }
                    else
					{
                        await ShowMessageAsync(AppResources.FileDamaged);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from picking or reading the file are sent to App Center and shown as a
                // generic error.
                Crashes.TrackError(ex);
                await ShowMessageAsync(AppResources.SomethingWrong);
            }
        });
    }

    [RelayCommand]
    private async Task Clear()
    {
        if (await _alertDialogService.ShowOkCancelPopup(AppResources.Warning, AppResources.LogsWillRemove,
                AppResources.Cancel, AppResources.Ok) != Entities.Enums.PopupTwiceButtons.RightButton)
            return;

        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Removing the saved file means the next ShareFile call writes it without asking about an
        // overwrite.
        var isFileExists = File.Exists(Path.Combine(folderPath, AppResources.Log));
        if (isFileExists)
            File.Delete(Path.Combine(folderPath, AppResources.Log));

        Log = string.Empty;
        DataState = Enums.DataState.Empty;
        await ShowMessageAsync(AppResources.LogsWereCleared);
    }

    #endregion

    #region -- Public properties --

    /// <summary>
    /// Generates the DataState and Log properties with change notification. The constructor sets
    /// DataState through the property.
    /// </summary>
    [ObservableProperty]
    private Enums.DataState _dataState;
    
    [ObservableProperty]
    private string _log;

    #endregion
}
