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
        /// <summary>
        /// The last address opened, kept only for the tests, which cannot read this process's console.
        /// </summary>
        public static Uri LastOpened { get; private set; }

        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            LastOpened = new Uri(uri);
            Console.WriteLine($"Browser ({launchMode}): {LastOpened.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
