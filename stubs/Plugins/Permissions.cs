// Stand-in for the Plugin.Permissions plug-in (the phone's permission prompts): every permission is
// Granted, except those listed in the KYC_PERMISSIONS_DENIED environment variable, a comma-separated
// list of entries "Name" (Denied) or "Name=Status" (any PermissionStatus), e.g.
// "Camera,Location=Unknown". A request answers the same status as a check. Read at each call.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// Entry point of the permissions plug-in.
    /// </summary>
    public static class CrossPermissions
    {
        /// <summary>
        /// The one permission service.
        /// </summary>
        public static IPermissions Current { get; } = new SettingPermissions();
    }

    /// <summary>
    /// Answers each permission's status from KYC_PERMISSIONS_DENIED.
    /// </summary>
    internal class SettingPermissions : IPermissions
    {
        private const string Variable = "KYC_PERMISSIONS_DENIED";

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();

            foreach (var permission in permissions)
                results[permission] = StatusOf(permission);

            return Task.FromResult(results);
        }

        /// <summary>
        /// The status the setting gives; throws InvalidOperationException for an entry that names
        /// no permission or status.
        /// </summary>
        private static PermissionStatus StatusOf(Permission permission)
        {
            var setting = Environment.GetEnvironmentVariable(Variable) ?? string.Empty;

            foreach (var entry in setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('=');
                var status = PermissionStatus.Denied;

                if (!Enum.TryParse(parts[0].Trim(), true, out Permission named)
                    || (parts.Length > 1 && !Enum.TryParse(parts[1].Trim(), true, out status)))
                {
                    throw new InvalidOperationException($"{Variable}: cannot read the entry \"{entry}\"");
                }

                if (named == permission)
                    return status;
            }

            return PermissionStatus.Granted;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// The permissions the app asks for.
    /// </summary>
    public enum Permission
    {
        Camera,
        Location,
        Microphone,
        Phone,
        Photos,
        Storage
    }

    /// <summary>
    /// The answer to a permission check or request.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    /// <summary>
    /// The phone's permission checks and prompts.
    /// </summary>
    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>
        /// Prompts for the permissions and answers the status of each.
        /// </summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}
