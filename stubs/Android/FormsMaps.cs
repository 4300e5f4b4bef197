// Stands in for Xamarin.Forms.Maps.Android's set-up: the map of stubs/Packages has no renderer to register.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
