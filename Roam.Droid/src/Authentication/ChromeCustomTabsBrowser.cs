using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using Plugin.CurrentActivity;

namespace Roam.Droid.Authentication
{
    /// <summary>
    /// The OpenID Connect client's browser: the sign-in runs in a Custom Tab opened by
    /// OidcAuthenticationActivity over the current activity.
    /// </summary>
    public class ChromeCustomTabsBrowser : IBrowser
    {
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            return OidcAuthenticationActivity.Authenticate(CrossCurrentActivity.Current.Activity, options.StartUrl);
        }
    }
}
