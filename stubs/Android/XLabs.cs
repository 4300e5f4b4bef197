// Stands in for XLabs.Platform's Android services: the Geolocator, whose positions come from the same setting as
// the Essentials Geolocation stand-in, and the MediaPicker, which the head only registers.
namespace XLabs.Platform.Services.Geolocation
{
    public class Geolocator : IGeolocator
    {
        /// <summary>
        /// The host always has its position provider.
        /// </summary>
        public bool IsGeolocationAvailable => true;

        /// <summary>
        /// Enabled while the provider has a fix.
        /// </summary>
        public bool IsGeolocationEnabled => Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync().Result != null;
    }
}

namespace XLabs.Platform.Services.Media
{
    public class MediaPicker
    {
    }
}
