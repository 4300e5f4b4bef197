// Stands in for AndroidX.Browser's Custom Tabs (Xamarin.AndroidX.Browser): the browser tab is an HttpClient
// that loads the URL and follows its redirects until one leads to a scheme that is not http(s), such as the
// app's callback, and hands that on as a VIEW intent to the activity registered for it. The tab covers the
// app meanwhile; when it ends anywhere else the user is taken back to the app. Also AndroidX.Core.Content,
// which the head names in a using only.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace AndroidX.Browser.CustomTabs
{
    public static class CustomTabsService
    {
        public const string ActionCustomTabsConnection = "android.support.customtabs.action.CustomTabsService";
    }

    public class CustomTabsIntent : Java.Lang.Object
    {
        /// <summary>
        /// One client for all tabs, so that cookies last as a browser's do.
        /// </summary>
        static readonly HttpClient Browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        CustomTabsIntent()
        {
        }

        public void LaunchUrl(Context context, Android.Net.Uri url)
        {
            ActivityHost.MoveToBack();
            Task.Run(async () =>
            {
                var delivered = false;
                try
                {
                    var next = new Uri(url.ToString());
                    while (next.Scheme == Uri.UriSchemeHttp || next.Scheme == Uri.UriSchemeHttps)
                    {
                        Console.WriteLine("Custom tab: " + next);
                        using var response = await Browser.GetAsync(next);
                        var location = response.Headers.Location;
                        if (location == null)
                        {
                            Console.WriteLine($"Custom tab: the page answers {(int)response.StatusCode} {response.ReasonPhrase} and leads nowhere");
                            break;
                        }
                        next = location.IsAbsoluteUri ? location : new Uri(next, location);
                    }
                    if (next.Scheme != Uri.UriSchemeHttp && next.Scheme != Uri.UriSchemeHttps)
                    {
                        delivered = ActivityHost.Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(next.OriginalString)));
                    }
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("Custom tab: " + e.Message);
                }
                if (!delivered)
                {
                    ActivityHost.MoveToFront();
                }
            });
        }

        public class Builder : Java.Lang.Object
        {
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Named by a using only.
    /// </summary>
    public static class ContextCompat
    {
    }
}
