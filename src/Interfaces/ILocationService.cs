/*
 * Declares a single check of whether device location is enabled.
 */
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace MasterLink.Interfaces
{
    public interface ILocationService
    {
        bool IsLocationEnabled();
    }
}
