using CommunityToolkit.Mvvm.ComponentModel;
using Plugin.BLE.Abstractions.Contracts;

namespace MasterLink.Entities.Models
{
    /// <summary>
    /// An instrument in the devices list; Device is the Bluetooth device found by a scan.
    /// </summary>
    public partial class EMDevice : ObservableObject
    {
        public string Id { get; set; }

        public string Name { get; set; }

        [ObservableProperty]
        private bool _isConnected;

        public IDevice Device { get; set; }
    }
}
