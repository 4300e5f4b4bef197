// Stands in for Android.App (Mono.Android): Activity with its lifecycle, Application, the [Activity] and
// [IntentFilter] attributes, and notifications, which the notification manager shows on the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    /// <summary>
    /// Lifecycle callbacks are made by ActivityHost on the main thread.
    /// </summary>
    public class Activity : Context
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Resumed;
        internal bool Stopped = true;
        bool _started;
        Android.Views.Window _window;

        public Intent Intent { get; set; }

        public Application Application => (Application)Application.Context;

        public Android.Views.Window Window => _window ??= new Android.Views.Window(this);

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Empty here, so an override that leaves out its base.OnCreate call runs normally; on
        /// Android that omission throws SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.Start(intent, this, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            IsFinishing = true;
            ActivityHost.Post(() => ActivityHost.Remove(this));
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformShow()
        {
            if (Stopped)
            {
                if (_started)
                {
                    OnRestart();
                }
                _started = true;
                Stopped = false;
                OnStart();
            }
            if (!Resumed)
            {
                Resumed = true;
                OnResume();
            }
        }

        internal void PerformHide(bool stop)
        {
            if (Resumed)
            {
                Resumed = false;
                OnPause();
            }
            if (stop && !Stopped)
            {
                Stopped = true;
                OnStop();
            }
        }

        internal void PerformDestroy() => OnDestroy();
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent _intent;

        PendingIntent(Intent intent)
        {
            _intent = intent;
        }

        /// <summary>
        /// The requestCode and flags are ignored, and every call wraps a new object. On Android a
        /// matching PendingIntent can be reused, and with UpdateCurrent its extras are replaced.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        /// <summary>
        /// Starts the activity with the intent kept, as Android does when the notification holding it is tapped.
        /// </summary>
        public void Send() => ActivityHost.Deliver(_intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }

        public string Text { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// The icon is dropped here. Android rejects a notification that is posted without a
            /// valid small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            /// <summary>
            /// Ignored in this stub, so a notification stays in GetActiveNotifications after its
            /// intent is sent. On Android, auto-cancel removes the notification when it is tapped.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => _notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();

        /// <summary>
        /// Shows the notification on the console; a notification with the same id replaces the earlier one.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_active)
            {
                _active[id] = notification;
            }
            Console.WriteLine($"Notification {id}: {notification.Title}: {notification.Text}");
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (_active)
            {
                return _active.Select(n => new Android.Service.Notification.StatusBarNotification(n.Key, n.Value)).ToArray();
            }
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        public StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }

        public Android.App.Notification Notification { get; }
    }
}
