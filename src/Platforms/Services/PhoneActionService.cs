/*
 * Implements the phone action service by reporting every access check and request as granted and
 * location as available. Getting the device id and opening any settings page throw
 * NotSupportedException. Storage permission handling is inherited unchanged from the base class.
 */
using System;
using System.Threading.Tasks;
using MasterLink.Managers;

namespace MasterLink.Platforms.Services
{
    public class PhoneActionService : BasePhoneActionService
    {
        /// <summary>
        /// This method is not async, so it throws at the call itself rather than returning a
        /// faulted task.
        /// </summary>
        public override Task OpenLocationSettingsAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// promptInformation is ignored, and with no await inside, these async methods complete
        /// synchronously with true.
        /// </summary>
        public override async Task<bool> RequestBluetoothAccessAsync(bool promptInformation)
        {
            return true;
        }

        public override async Task<bool> HaveBluetoothAccessAsync()
        {
            return true;
        }

        public override async Task<bool> HaveLocationAccessAsync()
        {
            return true;
        }

        public override async Task<bool> RequestLocationAccessAsync(bool promptInformation)
        {
            return true;
        }

        public override string GetDeviceId()
        {
            throw new NotSupportedException();
        }

        public override bool IsLocationAvailable()
        {
            return true;
        }

        public override Task OpenApplicationSettingsAsync()
        {
            throw new NotSupportedException();
        }

        public override Task OpenBluetoothSettingsAsync()
        {
            throw new NotSupportedException();
        }
    }
}
