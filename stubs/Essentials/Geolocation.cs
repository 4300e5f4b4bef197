// Stands in for Xamarin.Essentials.Geolocation: this machine has no GPS, so the position comes from the setting
// ROAM_POSITION ("latitude,longitude"); with no setting there is no fix.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(ReadPosition());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(ReadPosition());

        private static Location ReadPosition()
        {
            var setting = Environment.GetEnvironmentVariable("ROAM_POSITION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return null;
            }
            var parts = setting.Split(',');
            return new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
