using System;
using System.Threading.Tasks;

namespace MasterLink.Managers
{
    /// <summary>
    /// Defines a service for performing phone-related actions, such as checking device informations, checking and requesting app permissions, and opening settings pages.
    /// </summary>
    public abstract class BasePhoneActionService : Interfaces.IPhoneActionService
    {
        /// <summary>
        /// Returns the Device ID.
        /// </summary>
        public abstract string GetDeviceId();

        /// <summary>
        /// Checks if device location is available.
        /// </summary>
        public abstract bool IsLocationAvailable();

        /// <summary>
        /// Opens the device's application settings.
        /// </summary>
        /// <returns></returns>
        public abstract Task OpenApplicationSettingsAsync();

        /// <summary>
        /// Opens the device's Bluetooth settings.
        /// </summary>
        /// <returns></returns>
        public abstract Task OpenBluetoothSettingsAsync();

        /// <summary>
        /// Opens the device's location settings.
        /// </summary>
        /// <returns></returns>
        public abstract Task OpenLocationSettingsAsync();

        /// <summary>
        /// Requests Bluetooth access.
        /// </summary>
        /// <param name="promptInformation"></param>
        /// <returns></returns>
        public abstract Task<bool> RequestBluetoothAccessAsync(bool promptInformation);

        /// <summary>
        /// Checks if the app has Bluetooth access.
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> HaveBluetoothAccessAsync();

        /// <summary>
        /// Checks if the app has location access.
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> HaveLocationAccessAsync();

        /// <summary>
        /// Requests location access.
        /// </summary>
        /// <param name="promptInformation"></param>
        /// <returns></returns>
        public abstract Task<bool> RequestLocationAccessAsync(bool promptInformation);

        /// <summary>
        /// Requests storage access.
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> RequestStoragePermissionAsync()
        {
            // Android 13 doesn't need the storage permission anymore (readinng is not needed also for media)
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android && Microsoft.Maui.Devices.DeviceInfo.Version >= Version.Parse("13.0"))
            {
                // Returns early without asking, so on Android 13 or later no storage prompt is
                // ever shown.
                return true;
            }

            // Read and write are checked and requested separately; each prompt appears only when
            // its status is not already Granted.
            Microsoft.Maui.ApplicationModel.PermissionStatus statusReadPermission = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageRead>();

            if (statusReadPermission != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                // The status is replaced by the request result, so a denial here makes the final
                // result false.
                statusReadPermission = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageRead>();
            }

            // Write is asked even when read was denied, so the user may see two prompts in a row.
            Microsoft.Maui.ApplicationModel.PermissionStatus statusWritePermission = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageWrite>();

            if (statusWritePermission != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                statusWritePermission = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageWrite>();
            }

            // True only when both read and write end up Granted.
            return statusReadPermission == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted && statusWritePermission == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
        }
    }
}
