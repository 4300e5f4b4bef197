using Android.Content;

namespace Roam.Droid.Utils
{
    public static class IntentExtensions
    {
        /// <summary>
        /// True when Android hands the intent over again, as it does when the app is reopened from
        /// the recent apps list. A null intent is not redelivered.
        /// </summary>
        public static bool IsRedelivered(this Intent intent)
        {
            return intent != null && intent.Flags.HasFlag(ActivityFlags.LaunchedFromHistory);
        }
    }
}
