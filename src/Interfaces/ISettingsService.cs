/*
 * Declares readable and writable settings for the user, the device, the language and permission
 * prompts.
 */
namespace MasterLink.Interfaces
{
    public interface ISettingsService
    {
        string DeviceName { get; set; }

        string UserName { get; set; }

        string UserId { get; set; }

        string RootId { get; set; }

        string CurrentLanguage { get; set; }

        string DeviceID { get; set; }

        /// <summary>
        /// Flag for whether location permissions still need requesting.
        /// </summary>
        bool NeedRequestLocationPermissions { get; set; }

        bool IsDeviceRemembered { get; set; }
    }
}
