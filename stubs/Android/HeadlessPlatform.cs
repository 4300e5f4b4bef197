// Stands in for the platform services that Xamarin.Forms.Platform.Android gives Forms, on a host with no screen:
// the main thread is ActivityHost's queue, timers and the animation ticker post to it, application properties
// are kept in the app data folder, and DisplayAlert, action sheets and prompts are answered by Dialogs.Answer
// (by default the cancel button), each printed with its answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        public bool IsInvokeRequired => !ActivityHost.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ActivityHost.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Android's text sizes in sp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this host");

        public void OpenUriAction(Uri uri) => Console.WriteLine("Open URI: " + uri);

        public void QuitApplication() => Console.WriteLine("Quit application");

        /// <summary>
        /// Nothing is rendered, so native views measure nothing.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ActivityHost.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }
    }

    class HeadlessTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => ActivityHost.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Application.Properties, kept in a file in the app data folder as the Android platform keeps them.
    /// </summary>
    class HeadlessDeserializer : IDeserializer
    {
        static string PropertyStorePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(PropertyStorePath))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using var stream = File.OpenRead(PropertyStorePath);
            return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using var stream = File.Create(PropertyStorePath);
            new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Answers the dialogs that pages show.
    /// </summary>
    public static class Dialogs
    {
        static readonly object Subscriber = new object();

        /// <summary>
        /// Given a dialog's title, message and buttons (the cancel button first; for a prompt accept and cancel),
        /// returns the button chosen, or for a prompt the text typed; null chooses the cancel button. It is called
        /// off the main thread, so it may wait for an answer.
        /// </summary>
        public static Func<string, string, string[], string> Answer { get; set; } = (title, message, buttons) => null;

        internal static void Subscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, alert) =>
                Ask("Alert", alert.Title, alert.Message, new[] { alert.Cancel, alert.Accept }, answer => alert.SetResult(answer != null && answer == alert.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, sheet) =>
                Ask("Action sheet", sheet.Title, null, new[] { sheet.Cancel, sheet.Destruction }.Concat(sheet.Buttons).ToArray(), answer => sheet.SetResult(answer ?? sheet.Cancel)));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, prompt) =>
                Ask("Prompt", prompt.Title, prompt.Message, new[] { prompt.Cancel, prompt.Accept }, prompt.SetResult));
        }

        /// <summary>
        /// A page shows its dialogs only once it has a platform.
        /// </summary>
        internal static void EnablePlatform(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                EnablePlatform(child);
            }
        }

        static void Ask(string kind, string title, string message, string[] buttons, Action<string> setResult)
        {
            buttons = buttons.Where(b => b != null).ToArray();
            Task.Run(() =>
            {
                var answer = Answer(title, message, buttons);
                Console.WriteLine($"{kind}: {title} | {message} | {string.Join(" / ", buttons)} -> {answer ?? buttons.FirstOrDefault()}");
                setResult(answer);
            });
        }
    }
}
