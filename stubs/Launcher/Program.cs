// Stands in for Android's launcher and the person at the screen. It starts the activity marked MainLauncher and
// runs its lifecycle (OnCreate, OnStart, OnResume), hands it a VIEW intent for a link given on the command line,
// and keeps the main thread running until stopped. It prints each page as it appears and each alert with the
// answer given: a line typed on standard input (a button's text or number), or the cancel button when there is none.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace Roam.Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };
            Dialogs.Answer = AskAtConsole;
            Start(args.FirstOrDefault());
            stop.Token.WaitHandle.WaitOne();
        }

        /// <summary>
        /// Launches the app on the host's main thread, then gives it the link, if any, as Android does for a
        /// link opened from outside the app.
        /// </summary>
        public static Activity Start(string link = null)
        {
            // Android keeps the app's own files (its Personal folder) in the app's data folder: HOME points there,
            // and the folder is made, since .NET gives no Personal folder where there is none.
            var appData = Xamarin.Essentials.FileSystem.AppDataDirectory;
            Environment.SetEnvironmentVariable("ROAM_APPDATA", appData);
            Environment.SetEnvironmentVariable("HOME", appData);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);

            // Android finds the launcher activity in the installed package: here, the assemblies beside this one.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "Roam*.dll"))
            {
                Assembly.LoadFrom(file);
            }
            var activity = ActivityHost.Invoke(() =>
            {
                var launched = ActivityHost.Launch(ActivityHost.MainLauncher, new Intent(Intent.ActionMain));
                Application.Current.PageAppearing += (sender, page) =>
                {
                    if (!(page is NavigationPage))
                    {
                        Console.WriteLine($"Page: {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : " (" + page.Title + ")")}");
                    }
                };
                return launched;
            });
            if (!string.IsNullOrEmpty(link))
            {
                ActivityHost.Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
            }
            return activity;
        }

        private static string AskAtConsole(string title, string message, string[] buttons)
        {
            Console.WriteLine($"? {title} | {message} | " + string.Join(" ", buttons.Select((b, i) => $"[{i + 1}] {b}")));
            var line = Console.ReadLine()?.Trim();
            if (int.TryParse(line, out int number) && number >= 1 && number <= buttons.Length)
            {
                return buttons[number - 1];
            }
            return string.IsNullOrEmpty(line) ? null : line;
        }
    }
}
