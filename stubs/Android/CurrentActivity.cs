// Stands in for Plugin.CurrentActivity: the activity on top, as the activity lifecycle reports it.
using Android.App;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity => ActivityHost.Current;
    }
}
