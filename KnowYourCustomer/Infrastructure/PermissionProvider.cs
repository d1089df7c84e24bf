/*
 * Lists the runtime permissions the app requests for the current platform. Android adds Phone and
 * Storage, other platforms get Photos instead, and both lists include Camera, Microphone and
 * Location.
 */
using KnowYourCustomer.Helpers;
using Plugin.Permissions.Abstractions;

namespace KnowYourCustomer.Infrastructure
{
    public class PermissionProvider
    {
        public virtual Permission[] GetAllRequiredPermissions()
        {
            if (!DeviceHelper.IsAndroid())
            {
                return new[] { Permission.Camera, Permission.Microphone, Permission.Photos, Permission.Location };
            }
            else
            {
                return new[] { Permission.Phone, Permission.Camera, Permission.Storage, Permission.Location, Permission.Microphone};
            }
        }
    }
}
