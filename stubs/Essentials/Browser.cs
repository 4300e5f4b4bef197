// Stands in for Xamarin.Essentials.Browser: this machine has no browser for the app, so it prints what it opens.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"Browser ({launchMode}): {new Uri(uri).AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
