/*
 * Hosts the Xamarin.Forms app as the single-instance Android activity. It registers platform
 * services, initialises Forms, maps, Essentials and the barcode scanner, and builds a debug-level
 * Android logger that it hands to App. The launch intent and any later intents are routed into App
 * in two ways: the query of a custom-scheme link goes to HandleQueryString, and notification
 * extras are converted to ExtraNotificationData. Login activity results, permission results and
 * back presses are forwarded to their matching handlers.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Essentials;
using System.Diagnostics;
using Plugin.Permissions;
using Roam.Droid;
using Roam.Utils;
using XLabs.Platform.Services.Media;
using ZXing.Mobile;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Serilog;
using Serilog.Events;
using Debug = System.Diagnostics.Debug;
using Roam.Notifications;
using Roam.Droid.Utils;
using Roam.Droid.Notifications;
using Roam.Droid.Authentication;

namespace Roam.Droid
{
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
        DataScheme = "alvovex-roam",
        Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
    [Activity(Label = "Roam", Icon = "@mipmap/icon", Theme = "@style/RoamTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, RoundIcon = "@mipmap/icon_round", LaunchMode = LaunchMode.SingleInstance, Exported = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        // This is async void because the override cannot return a Task. Forms must be loaded
        // before the launch handlers run, since each handler returns early unless
        // Application.Current is an App.
        protected override async void OnCreate(Bundle bundle)
        {
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.RoamToolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.RoamTabs;

            DependencyService.Register<MediaPicker>();
            DependencyService.Register<XLabs.Platform.Services.Geolocation.Geolocator>();
            DependencyService.Register<ChromeCustomTabsBrowser>();
            DependencyService.Register<LocalNotificationService>();
            
            // Replaces the splash theme named in the Activity attribute with the main theme before
            // base.OnCreate creates the views.
            SetTheme(Resource.Style.RoamTheme);
            base.OnCreate(bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::Xamarin.FormsMaps.Init(this, bundle);
            Platform.Init(this, bundle);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);

            var log = new LoggerConfiguration()
                .MinimumLevel.Is(LogEventLevel.Debug)
                .WriteTo.AndroidLog(outputTemplate: "[{Level}] {Message:l}{NewLine:l}{Exception:l}")
                .Enrich.WithProperty("SourceContext", "EHS360")
                .CreateLogger();

            LoadApplication(new App(log));
            DeviceUtils_Android.mainActivity = this;
            // Resize mode shrinks the window when the soft keyboard opens instead of panning the
            // content.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), WindowSoftInputModeAdjust.Resize);
            
            // On a cold start the launch intent is handled here, with the notification checked
            // before the query. OnNewIntent runs them in the opposite order.
            await HandleLaunchFromNotification(Intent);
            await HandleLaunchQuery(Intent);

            // Runs only after both launch handlers have completed.
            await FirebaseUtils.NotifyOfCurrentFirebaseToken();
        }

        // Because of LaunchMode.SingleInstance, an intent that arrives while the activity exists
        // comes here instead of to OnCreate. The data is in the intent passed in, not in
        // Activity.Intent.
        protected override async void OnNewIntent(global::Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            await HandleLaunchQuery(intent);
            await HandleLaunchFromNotification(intent);
        }

        private static async Task HandleLaunchQuery(Intent intent)
        {
            if(intent.IsRedelivered())
                return;
            if (!(Xamarin.Forms.Application.Current is App app))
                return;

            var query = intent?.Data?.Query;

            await app.HandleQueryString(query);
        }

        private static async Task HandleLaunchFromNotification(Intent intent)
        {
            if (intent.IsRedelivered())
                return;
            if (!(Xamarin.Forms.Application.Current is App app))
                return;

            var extras = intent?.Extras;
            // Any non-empty extras bundle counts as a notification launch. The bundle is not
            // checked for the notification keys, so App receives whichever of them are present.
            if (extras != null && !extras.IsEmpty)
            {
                // There may be data on why we're launching but it's up to the client to handle it
                await app.HandleOpenPushNotification(GetPushNotificationData(extras));
            }
        }

        // A missing string key comes back as null and a missing boolean as false, so a partial
        // payload still produces an object.
        private static ExtraNotificationData GetPushNotificationData(Bundle extras)
        {
           var recordId = extras.GetString(PushNotificationKeys.RecordId);
           var formId = extras.GetString(PushNotificationKeys.FormId);
           var notificationId = extras.GetString(PushNotificationKeys.NotificationId);
           var isOfflineValidationError = extras.GetBoolean(PushNotificationKeys.IsOfflineValidationError);

           return new ExtraNotificationData
           {
               RecordId = recordId,
               FormId = formId,
               NotificationId = notificationId,
               IsOfflineValidationError = isOfflineValidationError,
           };
        }

        // Only the login activity's request code is forwarded. Other results reach just the base
        // class.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            
            // We receive a request code from starting the login screen
            if (requestCode == OidcAuthenticationActivity.RequestCode)
                OidcAuthenticationActivity.ProcessAuthenticationResult(resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials and Plugin.Permissions each track their own pending requests.
            // Both must see the result for their awaited permission calls to complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // While the photo annotation editor is open, the back press is sent as a message and
            // base.OnBackPressed is skipped, so the page stays open.
            if (Roam.Utils.PhotoAnnotation.ImageEditor.IsOpened)
            {
                // Let the image annotation control handle the Android back button
                MessagingCenter.Send(Xamarin.Forms.Application.Current, "PhotoAnnotationAndroidBackButton");
                return;
            }
            
            base.OnBackPressed();
        }
    }
}
