/*
 * Stores app settings as typed properties over MAUI Preferences, with each property's own name as
 * its storage key. A getter returns its default when nothing has been saved yet: the localized
 * no-device-paired text for the device name, "en" for the language, false for the flags and an
 * empty string otherwise.
 */
using MasterLink.ApplicationResources;
using MasterLink.Interfaces;
using Microsoft.Maui.Storage;


namespace MasterLink.Managers
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Because keys come from nameof, renaming any of these properties changes its key, and
        /// values saved under the old name are no longer read.
        /// </summary>
        public string DeviceName
        {
            get => Preferences.Get(nameof(DeviceName), AppResources.NoDevicePaired);
            set => Preferences.Set(nameof(DeviceName), value);
        }

        public string UserName
        {
            get => Preferences.Get(nameof(UserName), string.Empty);
            set => Preferences.Set(nameof(UserName), value);
        }

        public string UserId
        {
            get => Preferences.Get(nameof(UserId), string.Empty);
            set => Preferences.Set(nameof(UserId), value);
        }

        public string RootId
        {
            get => Preferences.Get(nameof(RootId), string.Empty);
            set => Preferences.Set(nameof(RootId), value);
        }

        public string CurrentLanguage
        {
            get => Preferences.Get(nameof(CurrentLanguage), "en");
            set => Preferences.Set(nameof(CurrentLanguage), value);
        }

        public bool IsDeviceRemembered
        {
            get => Preferences.Get(nameof(IsDeviceRemembered), false);
            set => Preferences.Set(nameof(IsDeviceRemembered), value);
        }

        public string DeviceID
        {
            get => Preferences.Get(nameof(DeviceID), string.Empty);
            set => Preferences.Set(nameof(DeviceID), value);
        }

        public bool NeedRequestLocationPermissions
        {
            get => Preferences.Get(nameof(NeedRequestLocationPermissions), false);
            set => Preferences.Set(nameof(NeedRequestLocationPermissions), value);
        }
    }
}
