// Stands in for Plugin.Permissions' Android implementation: the results of permission requests, which the
// Plugin.Permissions stand-in of stubs/Packages answers at once, so none is pending when a result arrives.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
