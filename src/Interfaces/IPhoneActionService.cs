namespace MasterLink.Interfaces
{
    /// <summary>
    /// Platform actions for settings screens and runtime permissions; Bluetooth scanning may also
    /// need location access, so both checks exist.
    /// </summary>
    public interface IPhoneActionService
    {
        /// <summary>
        /// Opening bluetooth settings on phone
        /// </summary>
        Task OpenBluetoothSettingsAsync();

        /// <summary>
        /// Opening this application settigns on phone
        /// </summary>
        Task OpenApplicationSettingsAsync();

        /// <summary>
        /// Requesting bluetooth access
        /// </summary>
        /// <returns></returns>
        Task<bool> RequestBluetoothAccessAsync(bool promptInformation);

        /// <summary>
        /// Checking, if having bluetooth access
        /// </summary>
        /// <returns></returns>
        Task<bool> HaveBluetoothAccessAsync();

        /// <summary>
        /// Checking, if having Location access
        /// </summary>
        /// <returns></returns>
        Task<bool> HaveLocationAccessAsync();

        /// <summary>
        /// Requesting Location access
        /// </summary>
        /// <returns></returns>
        Task<bool> RequestLocationAccessAsync(bool promptInformation);

        /// <summary>
        /// Checking, if Location access is turned On on phone
        /// </summary>
        /// <returns>True, if Location access is turned on</returns>
        bool IsLocationAvailable();

        /// <summary>
        /// Opening GPS settings on phone
        /// </summary>
        /// <returns></returns>
        Task OpenLocationSettingsAsync();

        /// <summary>
        /// Получение идентификатора устройства
        /// </summary>
        /// <returns></returns>
        string GetDeviceId();

        /// <summary>
        /// Returns true only when storage access is granted, which PDF export depends on.
        /// </summary>
        Task<bool> RequestStoragePermissionAsync();
    }
}
