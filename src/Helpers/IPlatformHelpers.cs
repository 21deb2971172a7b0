/*
 * Declares one platform hook that checks for and requests Bluetooth permissions, returning the
 * resulting status.
 */
using Microsoft.Maui.ApplicationModel;

namespace MasterLink.Helpers;

public interface IPlatformHelpers
{
    Task<PermissionStatus> CheckAndRequestBluetoothPermissions();
}
