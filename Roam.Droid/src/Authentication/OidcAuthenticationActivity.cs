using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Browser.CustomTabs;
using IdentityModel.OidcClient.Browser;

namespace Roam.Droid.Authentication
{
    /// <summary>
    /// Opens the sign-in page in a Custom Tab and receives the sign-in service's redirect to the
    /// app's callback scheme. The caller gets the callback through OnActivityResult, which hands
    /// it to ProcessAuthenticationResult. Coming back without a callback cancels the sign-in.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(new[] { Intent.ActionView },
        DataScheme = "alvovex-roam-auth",
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    public class OidcAuthenticationActivity : Activity
    {
        public const int RequestCode = 14803;
        const string StartUrlKey = "StartUrl";
        static TaskCompletionSource<BrowserResult> _result;

        bool _isBrowserOpened;

        /// <summary>
        /// Starts the sign-in from the caller; the task completes when the caller passes the
        /// result to ProcessAuthenticationResult.
        /// </summary>
        public static Task<BrowserResult> Authenticate(Activity caller, string startUrl)
        {
            _result = new TaskCompletionSource<BrowserResult>();

            var intent = new Intent(caller, typeof(OidcAuthenticationActivity)).PutExtra(StartUrlKey, startUrl);
            caller.StartActivityForResult(intent, RequestCode);

            return _result.Task;
        }

        public static void ProcessAuthenticationResult(Result resultCode, Intent data)
        {
            var result = resultCode == Result.Ok && data?.Data != null
                ? new BrowserResult { ResultType = BrowserResultType.Success, Response = data.Data.ToString() }
                : new BrowserResult { ResultType = BrowserResultType.UserCancel };

            _result?.TrySetResult(result);
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!_isBrowserOpened)
            {
                _isBrowserOpened = true;
                new CustomTabsIntent.Builder().Build().LaunchUrl(this, Android.Net.Uri.Parse(Intent.GetStringExtra(StartUrlKey)));
            }
            else if (!IsFinishing)
            {
                // Back from the browser without a callback: the result stays Canceled.
                Finish();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
