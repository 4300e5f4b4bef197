using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Roam.Utils
{
    /// <summary>
    /// Answers whether the app may use a device permission. The Plugin.Permissions stand-in has no
    /// permission system (this host grants permissions at install time), so every permission is
    /// granted.
    /// </summary>
    public static class Permissions
    {
        public static Task<bool> HasPermission(Permission permission)
        {
            return Task.FromResult(true);
        }
    }
}
