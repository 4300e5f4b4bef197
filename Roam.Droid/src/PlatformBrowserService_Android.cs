using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Roam.Droid.Authentication;
using Roam.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.PlatformBrowserService_Android))]

namespace Roam.Droid
{
    /// <summary>
    /// Closes the sign-in browser by finishing the activity that holds it, which cancels a sign-in
    /// still under way.
    /// </summary>
    public class PlatformBrowserService_Android : IPlatformBrowserService
    {
        public Task CloseBrowser()
        {
            if (CrossCurrentActivity.Current.Activity is OidcAuthenticationActivity authenticationActivity)
            {
                authenticationActivity.Finish();
            }

            return Task.CompletedTask;
        }
    }
}
