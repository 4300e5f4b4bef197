// Stands in for RootCheck: a device counts as rooted when an su binary or Superuser.apk is in one of Android's
// usual places.
using System.IO;
using System.Linq;

namespace RootCheck
{
    public static class RootChecker
    {
        static readonly string[] RootPaths =
        {
            "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su",
            "/data/local/bin/su", "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"
        };

        public static bool IsRooted() => RootPaths.Any(File.Exists);
    }
}
