// Stands in for Xamarin.Essentials.Platform (Android): the Essentials stand-ins need no activity, and this host
// grants permissions at install time, so neither call has anything to do.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
