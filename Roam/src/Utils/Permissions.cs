using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Roam.Utils
{
    /// <summary>
    /// Answers whether the app may use a device permission, asking the user for it when it has not
    /// been granted yet.
    /// </summary>
    public static class Permissions
    {
        public static async Task<bool> HasPermission(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                results.TryGetValue(permission, out status);
            }

            return status == PermissionStatus.Granted;
        }
    }
}
