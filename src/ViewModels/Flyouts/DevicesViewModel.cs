/*
 * Scans for nearby Bluetooth devices through IDeviceManager, lets the user connect to one, and
 * reconnects to a remembered device on its own. While a scan runs, discovery events add matches to
 * a private list, which is copied into the bound Devices collection only when the scan succeeds.
 * Pairing stores the device id and name in settings and marks it remembered. When the view later
 * appears with no connection, ViewAppeared starts a scan, and its completion pairs whichever found
 * device has the stored id. Scan and PairDevice share the cancellation source, and a disconnect
 * event drops the entry and clears the stored name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResourceManager.Maui;
using MasterLink.ApplicationResources;
using MasterLink.Entities.Enums;
using MasterLink.Entities.Models;
using MasterLink.Enums;
using MasterLink.Helpers;
using MasterLink.Interfaces;
using Plugin.BLE.Abstractions.EventArgs;
using System.Collections.ObjectModel;
using Burkus.Mvvm.Maui;
using Device = Microsoft.Maui.Controls.Device;

namespace MasterLink.ViewModels.Flyouts
{
    #region variables

    public partial class DevicesViewModel : BaseViewModel
    {
        private readonly ILocalizationResourceManager _resourceManager;
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;
        private readonly IDeviceManager _deviceManager;
        protected IPhoneActionService _phoneActionService;
        private readonly IAlertDialogService _alertDialogService;

        [ObservableProperty]
        private ObservableCollection<EMDevice> _devices;

        /// <summary>
        /// Filled by AdapterOnDeviceDiscovered during a scan; Devices only receives a copy after a
        /// successful scan, so the bound list stays empty while scanning.
        /// </summary>
        private ObservableCollection<EMDevice> _localDevices;

        /// <summary>
        /// True while a scan runs; Scan flips it, so calling Scan during a scan stops it.
        /// </summary>
        [ObservableProperty]
        private bool _isScanActivated;

        [ObservableProperty]
        private DataState _dataState = DataState.Empty;

        #endregion

        #region constructors

        /// <summary>The devices view model.</summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="deviceManager">The device manager.</param>
        public DevicesViewModel(INavigationService navigationService,
                                IDeviceManager deviceManager,
                                IPhoneActionService phoneActionService,
                                ISettingsService settingsService,
                                IAlertDialogService alertDialogService,
                                ILocalizationResourceManager resourceManager) : base(navigationService, settingsService)
        {
            _deviceManager = deviceManager;
            _phoneActionService = phoneActionService;
            _alertDialogService = alertDialogService;
            _resourceManager = resourceManager;

            // Scan and PairDevice cancel this source to stop a running scan, and the source is
            // replaced after each successful scan and each cancel in PairDevice, so _token must
            // always come from the current _tokenSource.
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;

            _deviceManager = deviceManager;

            // Both handlers are attached once, for the lifetime of this view model.
            _deviceManager.DeviceDiscovered += AdapterOnDeviceDiscovered;
            _deviceManager.DeviceDisconnected += AdapterOnDeviceDisconnected;

            var isDeviceConnected = _deviceManager.IsDeviceConnected();
            // With no connection, the stored name is cleared and the constructor ends with Devices
            // and _localDevices unset; ViewAppeared creates _localDevices before any scan.
            if (!isDeviceConnected)
            {
                settingsService.DeviceName = null;
                return;
            }

            // When already connected, the list shows that one device built from settings, marked
            // connected, with no Bluetooth device object attached.
            _localDevices = new ObservableCollection<EMDevice>();
            _localDevices.Add(new EMDevice
            {
                Id = settingsService.DeviceID,
                Name = settingsService.DeviceName,
                IsConnected = true,
            });
            Devices = _localDevices;
        }


        public override async void ViewAppeared()
        {
            DeviceName = settingsService.DeviceName;
            UserName = settingsService.UserName;

            // When connected, the state becomes Idle and the method returns before
            // base.ViewAppeared is reached.
            var isDeviceConnected = _deviceManager.IsDeviceConnected();
            if (isDeviceConnected)
            {
                DataState = DataState.Idle;
                return;
            }

            // Bluetooth access is requested, then a one-second pause follows before scanning can
            // start.
            await _phoneActionService.RequestBluetoothAccessAsync(false);

            await Task.Delay(1000);

            _localDevices = new();

            // Only a remembered device triggers the automatic scan; otherwise the user starts Scan
            // by hand.
            if (settingsService.IsDeviceRemembered)
            {
                DataState = DataState.Empty;
                ShowLoading(AppResources.TryingToConnectToPreviousDevice);
                await ConnectAutoToDevice();
            }

            base.ViewAppeared();
        }

        /// <summary>
        /// Determines whether this instance has correct permissions
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has correct permissions; otherwise, <c>false</c>.</returns>
        private async Task<bool> HasCorrectPermissions()
        {
            // Any status other than Granted opens the app's settings page and yields false.
            var status = await DependencyService.Get<IPlatformHelpers>().CheckAndRequestBluetoothPermissions();
            if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                // go to settings
                AppInfo.ShowSettingsUI();
                return false;
            }

            return true;
        }

        private async Task ConnectAutoToDevice()
        {
            // With Bluetooth off, the loading overlay shown by ViewAppeared is hidden and no scan
            // starts.
            if (_deviceManager.BluetoothState == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
            {
                await ShowMessageAsync(AppResources.BluetoothIsOff);
                HideLoading();
                return;
            }

            // IsScanActivated is false here, so Scan starts a new scan; the pairing with the
            // remembered device happens when that scan completes.
            await Scan();
        }

        #endregion

        #region commands

        [RelayCommand]
        private async Task Scan()
        {
            // Both lists are cleared when a scan starts, so results from an earlier scan cannot
            // appear again or be picked up by auto pairing. A tap that stops the scan keeps what it
            // found.
            if (!IsScanActivated)
            {
                Devices = new ObservableCollection<EMDevice>();
                _localDevices = new ObservableCollection<EMDevice>();
            }

            var needRequestLocationPermissions = settingsService.NeedRequestLocationPermissions;

            // The flag is cleared before the notice is shown, so the Android location notice
            // appears at most once.
            if (Device.RuntimePlatform == "Android" && needRequestLocationPermissions)
            {
                settingsService.NeedRequestLocationPermissions = false;
                await _alertDialogService.ShowOkPopup(AppResources.Notification, AppResources.LocationPermitionMessage, AppResources.Ok);
            }

            IsScanActivated = !IsScanActivated;
            if (!IsScanActivated)
            {
                // Stops the running scan, whose token came from this source.
                _tokenSource.Cancel();
                DataState = Devices.HasAny() ? DataState.Idle : DataState.Empty;
                return;
            }

            // While scanning, a remembered device gives Idle and otherwise Undefined.
            DataState = settingsService.IsDeviceRemembered ? DataState.Idle : DataState.Undefined;

            Devices = new ObservableCollection<EMDevice>();
            // The scan is queued on the main thread and not awaited, so Scan returns before
            // scanning, or any automatic pairing, has finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The token is read when the callback runs, so a Cancel on the current source ends
                // this scan.
                var scanResponse = await _deviceManager.ScanningForDevicesAsync(_token);
                if (scanResponse.IsSuccess)
                {
                    // A new source after success gives the next scan a token that has not been
                    // cancelled.
                    _tokenSource = new CancellationTokenSource();
                    _token = _tokenSource.Token;

                    IsScanActivated = false;

                    Devices = new ObservableCollection<EMDevice>(_localDevices);

                    DataState = Devices.HasAny() ? DataState.Idle : DataState.Empty;
                    if (settingsService.IsDeviceRemembered)
                    {
                        var rememberedDeviceId = settingsService.DeviceID;
                        if (Devices.HasAny())
                        {
                            // Matching uses the Bluetooth Id, because discovery sets EMDevice.Id
                            // from Device.Id and PairDevice stores that Id as DeviceID.
                            var device = Devices.Where(x => x.Device.Id == new Guid(rememberedDeviceId)).FirstOrDefault();
                            if (device != null)
                            {
                                ShowLoading(string.Format(AppResources.PreviousDeviceFound, device.Device.Name));
                                await Task.Delay(1000);

                                await PairDevice(device);
                            }
                            else
                            {
                                await ShowMessageAsync(AppResources.SomethingWrongWithConnectingToPrevoiusDevice);
                                HideLoading();
                            }
                        }
                        else
                        {
                            await ShowMessageAsync(AppResources.SomethingWrongWithConnectingToPrevoiusDevice);
                            HideLoading();
                            // The scan found nothing, so the state falls back to Empty after the
                            // message.
                            DataState = DataState.Empty;
                        }
                    }
                }
                else
                {
                    // On a failed scan the flag is cleared, so the next Scan call starts a new
                    // scan instead of stopping one.
                    DataState = DataState.Empty;
                    await ShowMessageAsync(scanResponse.Message);
                    IsScanActivated = false;
                    HideLoading();
                }
            });
        }

        private void AdapterOnDeviceDisconnected(object sender, DeviceErrorEventArgs e)
        {
            // The stored name is cleared first so the bound DeviceName picks up the empty value.
            settingsService.DeviceName = null;
            DeviceName = settingsService.DeviceName;

            // The entry is found by the stored DeviceID; if none matches, disconnectedDevice is null
            // and Remove leaves the list unchanged. A page that never scanned has no list yet, and
            // every devices page hears of the lost connection, so that is no reason to stop.
            var disconnectedDevice = Devices?.FirstOrDefault(i => i.Id == settingsService.DeviceID);

            Devices?.Remove(disconnectedDevice);

            DataState = Devices.HasAny() ? DataState.Idle : DataState.Empty;
        }

        private void AdapterOnDeviceDiscovered(object sender, DeviceEventArgs args)
        {
            // Devices without a usable name are ignored before the name filter is applied.
            if (string.IsNullOrWhiteSpace(args.Device.Name))
            {
                return;
            }

            // Only devices whose name contains "Braranix" are listed, and each Bluetooth Id is
            // added once even if it advertises repeatedly.
            if (args.Device.Name.Contains("Braranix"))
            {
                // Discovery can report the same device many times; comparing Ids keeps one entry
                // per device.
                if (!_localDevices.Any(i => i.Device.Id == args.Device.Id))
                {
                    _localDevices.Add(new EMDevice
                    {
                        Device = args.Device,
                        Id = args.Device.Id.ToString(),
                        Name = args.Device.Name,
                        IsConnected = false,
                    });
                }
            }

        }


        [RelayCommand]
        private async Task PairDevice(EMDevice device)
        {
            // When already connected, the method shows a message and returns without showing the
            // loading overlay.
            var isDeviceConnected = _deviceManager.IsDeviceConnected();
            if (isDeviceConnected)
            {
                await ShowMessageAsync(AppResources.AlreadyConnected);
                return;
            }

            ShowLoading(AppResources.ConnectingToDevice);
            // Any running scan is cancelled before connecting, and a fresh source is made at once
            // so the next scan is not cancelled as soon as it starts.
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            await Task.Delay(500);
            var connectResponse = await _deviceManager.ConnectToDeviceAsync(device.Device);
            // The state becomes Idle whether or not the connection succeeded.
            DataState = DataState.Idle;
            if (connectResponse.IsSuccess)
            {
                // Storing the id and setting IsDeviceRemembered lets a later ViewAppeared without
                // a connection reconnect to this device on its own.
                settingsService.DeviceID = device.Id;
                settingsService.IsDeviceRemembered = true;
                settingsService.DeviceName = device.Name;

                DeviceName = settingsService.DeviceName;
                device.IsConnected = true;

                await ShowMessageAsync(AppResources.DeviceWasPairedSuccessfully);

                // IsDeviceRemembered was set just above, so the side menu opens after every
                // successful pairing.
                if (settingsService.IsDeviceRemembered)
                {
                    OpenSideMenu();
                }
            }
            else
                await ShowMessageAsync(connectResponse.Message);

            // The overlay is hidden on both the success and the failure path.
            HideLoading();
        }
        #endregion
    }
}
