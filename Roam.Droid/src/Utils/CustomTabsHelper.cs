using System.Linq;
using Android.Content;
using AndroidX.Browser.CustomTabs;

namespace Roam.Droid.Utils
{
    public static class CustomTabsHelper
    {
        /// <summary>
        /// The package of a browser that offers Custom Tabs, or null when there is none.
        /// </summary>
        public static string GetPackageNameToUse(Context context)
        {
            var serviceIntent = new Intent(CustomTabsService.ActionCustomTabsConnection);

            return context.PackageManager.QueryIntentServices(serviceIntent, 0).FirstOrDefault()?.ServiceInfo.PackageName;
        }
    }
}
