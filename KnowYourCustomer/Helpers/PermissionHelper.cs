/*
 * Checks and requests runtime permissions through CrossPermissions and sends the user to system
 * settings when they are denied or location services are off. CheckLocation and CheckPhoto rest on
 * Process, which yields true when granted and null otherwise, never false. ProcessAll and
 * ProcessLocationEnabled return plain booleans and, on failure, show a notice, open settings, wait
 * 500 ms and return the app to its root page.
 */
using Common.XamarinForms.Platform;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Permissions;
using KnowYourCustomer.Infrastructure;
using System.Linq;
using System;
using Common.XamarinForms.Toolkit;

namespace KnowYourCustomer.Helpers
{
    public static class PermissionHelper
    {
        private static readonly ILocationTracker LocationTracker = DependencyService.Get<ILocationTracker>();

        /// <summary>
        /// While location services are off it returns null without requesting the permission, after
        /// offering to open their settings.
        /// </summary>
        public static async Task<bool?> CheckLocation()
        {
            if (!LocationTracker.CheckEnabled())
            {
                if (await NotifyHelper.TryNotifyYesOrNo("MessageConfirmLocationSetting"))
                    LocationTracker.OpenLocationSetting();

                return null;
            }

            return await Process(Permission.Location);
        }

        /// <summary>
        /// Storage is requested only after camera access is granted; otherwise the result is null.
        /// </summary>
        public static async Task<bool?> CheckPhoto()
        {
            var cameraProcessResult = await Process(Permission.Camera);

            if (cameraProcessResult ?? false)
                return await Process(Permission.Storage);

            return null;
        }

        /// <summary>
        /// On iOS the Phone permission counts as granted. A request is made only when the checked
        /// status is not Granted, and its entry for this permission replaces the status. Any other
        /// outcome offers the app settings and gives null; exceptions are logged, shown as a
        /// generic error and give null too.
        /// </summary>
        private static async Task<bool?> Process(Permission permission)
        {
            try
            {
                if (DeviceHelper.IsiOs() && permission == Permission.Phone)
                    return true;

                var permissions = CrossPermissions.Current;
                var permissionStatus = await permissions.CheckPermissionStatusAsync(permission);

                if (permissionStatus != PermissionStatus.Granted)
                {
                    var results = await permissions.RequestPermissionsAsync(permission);
                    permissionStatus = results[permission];
                }

                if (permissionStatus == PermissionStatus.Granted)
                    return true;

                if (await NotifyHelper.TryNotifyYesOrNo("MessageConfirmPermissionSetting"))
                    LocationTracker.OpenAppPermissionSetting();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError();
            }

            return null;
        }

        /// <summary>
        /// Android requests all required permissions in one call and needs each one granted.
        /// Elsewhere they are checked and requested in turn; Location also accepts Unknown, every
        /// other permission must come back Granted, and any miss makes the result false.
        /// </summary>
        public static async Task<bool> ProcessAll()
        {
            var permissions = CrossPermissions.Current;
            var res = true;
            var provider = TypeHelper.Create<PermissionProvider>();
            var allRequiredPermissions = provider.GetAllRequiredPermissions();

            if (DeviceHelper.IsAndroid())
            {
                var re = await permissions.RequestPermissionsAsync(allRequiredPermissions);
                res = re.All(x => x.Value == PermissionStatus.Granted);
            }
            else
            {
                foreach (Permission requiredPermission in allRequiredPermissions)
                {
                    if (requiredPermission == Permission.Location)
                    {
                        if (await permissions.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                        {
                            if ((await permissions.RequestPermissionsAsync(requiredPermission))
                                .Any(x => x.Value != PermissionStatus.Granted && x.Value != PermissionStatus.Unknown))
                                res = false;
                        }
                    }
                    else
                    {
                        if (await permissions.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                        {
                            if ((await permissions.RequestPermissionsAsync(requiredPermission))
                                .Any(x => x.Value != PermissionStatus.Granted))
                                res = false;
                        }
                    }
                }
            }

            if (!res)
            {
                await OpenAppPermissionSetting();
                await Task.Delay(500);
                App.GoToRoot();
            }

            return res;
        }

        public static async Task<bool> ProcessLocationEnabled()
        {
            var res = LocationTracker.CheckEnabled();

            if (!res)
            {
                await OpenLocationSetting();
                await Task.Delay(500);
                App.GoToRoot();
            }

            return res;
        }

        /// <summary>
        /// The notice is started without awaiting, so settings open 500 ms later while it shows;
        /// the method completes once the notice is dismissed.
        /// </summary>
        public static async Task OpenAppPermissionSetting(string messageKey = null)
        {
            var messageTask = NotifyHelper.TryNotify(messageKey ?? "MessagePermissionAllApproved");
            await Task.Delay(500);
            LocationTracker.OpenAppPermissionSetting();
            await messageTask;
        }

        /// <summary>
        /// Same as OpenAppPermissionSetting, plus a 500 ms wait before the notice.
        /// </summary>
        public static async Task OpenLocationSetting(string messageKey = null)
        {
            await Task.Delay(500);
            var messageTask = NotifyHelper.TryNotify(messageKey ?? "MessagePermissionLocationEnabled");
            await Task.Delay(500);
            LocationTracker.OpenLocationSetting();
            await messageTask;
        }
    }
}
