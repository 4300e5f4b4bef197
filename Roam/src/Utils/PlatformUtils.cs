using System;
using Xamarin.Forms;

namespace Roam.Utils
{
    public static class PlatformUtils
    {
        /// <summary>
        /// Picks the value for the platform the app runs on; any platform other than iOS and UWP
        /// gets the Android value.
        /// </summary>
        public static T On<T>(T iOS, T UWP, T Android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.UWP:
                    return UWP;
                default:
                    return Android;
            }
        }

        /// <summary>
        /// Builds the view for iOS with the first function and for every other platform with the
        /// second.
        /// </summary>
        public static Xamarin.Forms.View On(Func<Xamarin.Forms.View> iOS, Func<Xamarin.Forms.View> Android)
        {
            return Device.RuntimePlatform == Device.iOS ? iOS() : Android();
        }
    }
}
