// Stands in for AndroidX.Browser's Custom Tabs (Xamarin.AndroidX.Browser): the browser tab is an HttpClient
// that loads the URL and follows its redirects, and submits a page's form when its script does so on load
// (an OpenID form_post answer), until one leads to a scheme that is not http(s), such as the app's callback,
// and hands that on (a form's fields as its query) as a VIEW intent to the activity registered for it. The tab
// covers the app meanwhile; when it ends anywhere else the user is taken back to the app. Also
// AndroidX.Core.Content, which the head names in a using only.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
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
                    HttpContent posted = null;
                    while (next.Scheme == Uri.UriSchemeHttp || next.Scheme == Uri.UriSchemeHttps)
                    {
                        Console.WriteLine("Custom tab: " + next);
                        using var response = posted == null ? await Browser.GetAsync(next) : await Browser.PostAsync(next, posted);
                        posted = null;
                        var location = response.Headers.Location;
                        var page = location == null ? await response.Content.ReadAsStringAsync() : "";
                        var form = Regex.Match(page, "<form[^>]*?(?:method=\"(\\w+)\"[^>]*?)?action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                        if (form.Success && page.Contains(".submit()"))
                        {
                            var fields = Regex.Matches(page, "<input[^>]*?name=\"([^\"]*)\"[^>]*?value=\"([^\"]*)\"", RegexOptions.IgnoreCase)
                                .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
                            next = new Uri(next, WebUtility.HtmlDecode(form.Groups[2].Value));
                            if (form.Groups[1].Value.Equals("post", StringComparison.OrdinalIgnoreCase) && next.Scheme.StartsWith(Uri.UriSchemeHttp))
                            {
                                posted = new FormUrlEncodedContent(fields);
                            }
                            else
                            {
                                var query = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
                                next = new Uri(next.GetLeftPart(UriPartial.Path) + "?" + query);
                            }
                            continue;
                        }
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
