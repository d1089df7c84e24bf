/*
 * Supplies the runtime permissions the app requests: phone, camera, storage and location on
 * Android, and camera, photos and location on every other platform.
 */
using Plugin.Permissions.Abstractions;
using KnowYourCustomer.Helpers;

namespace KnowYourCustomer.Infrastructure.LORVARA
{
    public class LorvaraPermissionProvider : PermissionProvider
    {
        public override Permission[] GetAllRequiredPermissions()
        {
            // Each call returns a newly built array.
            if (DeviceHelper.IsAndroid())
            {
                return new[]
               {
                    Permission.Phone,
                    Permission.Camera,
                    Permission.Storage,
                    Permission.Location
                };
            }
            else
            {
                return new[]
              {
                    Permission.Camera,
                    Permission.Photos,
                    Permission.Location
                };
            }
        }
    }
}
