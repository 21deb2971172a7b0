/*
 * Abstract subclass of MAUI's BasePlatformPermission that adds no members of its own.
 */
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MasterLink.Permissions
{
    public abstract class BlePermission : BasePlatformPermission
    {
        protected BlePermission()
        {
        }
    }
}
