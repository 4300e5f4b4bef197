/*
 * Android implementation of the shared device-utility interface, registered with the Xamarin.Forms
 * dependency service. The constructor reads the current activity once to size a keyboard
 * threshold, hook layout changes of the content view, and capture the managed app-configuration
 * restrictions that later calls read. Keyboard events come from comparing root and content view
 * heights on each layout pass, with a flag so each event fires only on a change of state. Other
 * members hand off to window flags, the package manager, the root checker, the custom-tabs helper
 * and secure storage.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Browser.CustomTabs;
using Java.Security;
using Plugin.CurrentActivity;
using Roam.Utils;
using Xamarin.Essentials;
using RootCheck;
using Roam.Droid.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.DeviceUtils_Android))]

namespace Roam.Droid
{
    public class DeviceUtils_Android : IDeviceUtils
    {
        /// <summary>
        /// Minimum height difference, in pixels, between the root and content views that counts as
        /// a visible keyboard; computed once from 200 by ConversionUtils.DpToPixel.
        /// </summary>
        readonly int _keyboardThresholdPx;
        /// <summary>
        /// Restrictions bundle captured at construction; null when the service or its bundle is
        /// unavailable, which makes the server URL null and AllowChangeServer false.
        /// </summary>
        readonly Bundle _appRestrictions;

        /// <summary>
        /// Last keyboard state seen by OnGlobalLayout, so KeyboardIsShown and KeyboardIsHidden fire
        /// only on transitions, not on every layout pass.
        /// </summary>
        bool _isShowingKeyboard;

        /// <summary>
        /// Static and assigned outside this class; PreventScreenLock dereferences it, so it must be
        /// set before that call.
        /// </summary>
        public static MainActivity mainActivity;
        public DeviceUtils_Android()
        {
            _keyboardThresholdPx = ConversionUtils.DpToPixel(CrossCurrentActivity.Current.Activity, 200);
            GetContentView().ViewTreeObserver.GlobalLayout += OnGlobalLayout;

            var restrictionManager = (RestrictionsManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.RestrictionsService);
            _appRestrictions = restrictionManager?.ApplicationRestrictions;
        }

        public void PreventScreenLock(bool prevent)
        {
            if (prevent)
            {
                mainActivity.Window.AddFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                mainActivity.Window.ClearFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn);
            }
        }

        public event EventHandler KeyboardIsHidden;
        public event EventHandler KeyboardIsShown;

        public bool IsChromeInstalled
        {
            get
            {
                // If Android 11 or later, then Chrome is installed
                var isDecimal = decimal.TryParse(DeviceInfo.VersionString, out var decimalVersion);

                // Only version strings that parse as one decimal take this path, e.g. "12" gives
                // 12 and returns true; "10.3.1" fails to parse and falls through to the
                // custom-tabs check.
                if (isDecimal && 11 <= decimalVersion)
                {
                    return true;
                }

                // Check for Chrome in a Custom Tab
                var chromePackageInfo = CustomTabsHelper.GetPackageNameToUse(CrossCurrentActivity.Current.Activity);

                return chromePackageInfo.HasValue();
            }
        }

        public bool IsJailBroken
        {
            get
            {
                return RootChecker.IsRooted();
            }
        }

        public string GetVersionNumber()
        {
            var context = CrossCurrentActivity.Current.Activity;
            var versionNumber = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            var versionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;

            // Yields e.g. "2.4.1 (57)": the version name, then the version code in parentheses.
            return $"{versionNumber} ({versionCode})";
        }

        static Android.Views.View GetContentView()
        {
            return CrossCurrentActivity.Current.Activity.Window.DecorView.FindViewById(Android.Resource.Id.Content);
        }

        void OnGlobalLayout(object sender, EventArgs e)
        {
            var view = GetContentView();
            // Example: root height 2200, content height 1300 and a threshold of 600 give a
            // difference of 900, so the keyboard counts as shown.
            if (
                view.RootView.Height - view.Height > _keyboardThresholdPx) // 200 = Some arbitrary keyboard threshold
            {
                if (!_isShowingKeyboard)
                {
                    KeyboardIsShown?.Invoke(this, EventArgs.Empty);
                }

                _isShowingKeyboard = true;
            }
            else
            {
                // Hidden fires once when the difference drops back to the threshold or below after
                // a shown state.
                if (_isShowingKeyboard)
                {
                    KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                    _isShowingKeyboard = false;
                }
            }
        }

        public string GetServerUrlFromAppConfig()
        {
            if (_appRestrictions?.ContainsKey("ServerURL") == true)
            {
                return _appRestrictions.GetString("ServerURL");
            }
            return null;
        }

        public bool AllowChangeServer()
        {
            // A key missing from the bundle reads as false, and a null bundle also gives false.
            return _appRestrictions?.GetBoolean("AllowChangeServer") == true;
        }

        public async Task SetAsync(string key, string value)
        {
            await SecureStorage.SetAsync(key, value);
        }

		public void InitMaps(string mapAuthKey)
		{
		}
	}
}
