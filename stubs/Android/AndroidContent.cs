// Stands in for Android.Content and Android.Content.PM (Mono.Android): Context with its files in the app data
// folder, system services and package information read from the app's AndroidManifest.xml, Intent, and the
// RestrictionsManager whose application restrictions (managed configuration) come from the setting
// ROAM_RESTRICTIONS ("key=value;key2=value2"; true and false are read as booleans).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768
    }

    [Flags]
    public enum ActivityFlags
    {
        LaunchedFromHistory = 0x100000
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string RestrictionsService = "restrictions";

        public string PackageName => PackageManager.Manifest.Attribute("package")?.Value;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// The theme is ignored here. On Android it sets the theme used by views created
        /// afterwards.
        /// </summary>
        public virtual void SetTheme(int resId)
        {
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return NotificationManager.Instance;
                case RestrictionsService:
                    return new RestrictionsManager();
                default:
                    return null;
            }
        }

        public Stream OpenFileInput(string name) => File.OpenRead(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name));

        public Stream OpenFileOutput(string name, FileCreationMode mode) =>
            new FileStream(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name),
                mode == FileCreationMode.Append ? FileMode.Append : FileMode.Create);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        /// <summary>
        /// The activity class this intent names, if it names one.
        /// </summary>
        public Type Component { get; }

        public ActivityFlags Flags { get; set; }

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            (Extras ??= new Bundle()).PutBoolean(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={Component?.Name} }}";
    }

    public class RestrictionsManager : Java.Lang.Object
    {
        public Bundle ApplicationRestrictions
        {
            get
            {
                var restrictions = new Bundle();
                var setting = Environment.GetEnvironmentVariable("ROAM_RESTRICTIONS") ?? "";
                foreach (var pair in setting.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)))
                {
                    if (bool.TryParse(pair[1], out var flag))
                    {
                        restrictions.PutBoolean(pair[0].Trim(), flag);
                    }
                    else
                    {
                        restrictions.PutString(pair[0].Trim(), pair[1].Trim());
                    }
                }
                return restrictions;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>
    /// The screen of a common xxhdpi phone.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 3f;

        public int HeightPixels => 1920;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class ServiceInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ServiceInfo ServiceInfo { get; set; }
    }

    /// <summary>
    /// Knows the app's own package, from the AndroidManifest.xml beside the app, and the one browser of this
    /// host, the Custom Tabs stand-in, which serves as Chrome.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            if (manifest.Attribute("package")?.Value != packageName)
            {
                // Android throws PackageManager.NameNotFoundException here. This stub throws a
                // plain Exception, so a catch for that type does not match.
                throw new Exception("NameNotFoundException: " + packageName);
            }
            return new PackageInfo
            {
                VersionName = manifest.Attribute(XName.Get("versionName", AndroidNamespace))?.Value,
                VersionCode = int.Parse(manifest.Attribute(XName.Get("versionCode", AndroidNamespace))?.Value ?? "0")
            };
        }

        /// <summary>
        /// A MAIN intent, which reaches the activity marked MainLauncher; null for another package.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Manifest.Attribute("package")?.Value ? new Intent(Intent.ActionMain) : null;

        public IList<ResolveInfo> QueryIntentServices(Intent intent, int flags)
        {
            var services = new List<ResolveInfo>();
            if (intent.Action == AndroidX.Browser.CustomTabs.CustomTabsService.ActionCustomTabsConnection)
            {
                services.Add(new ResolveInfo { ServiceInfo = new ServiceInfo { PackageName = "com.android.chrome" } });
            }
            return services;
        }
    }
}
