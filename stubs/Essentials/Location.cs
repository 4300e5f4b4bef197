// Stands in for Xamarin.Essentials.Location: a position and the great-circle (haversine) distance between two, in kilometres.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only latitude and longitude are kept, and CalculateDistance ignores its units and always
    /// returns kilometres, since DistanceUnits lacks the Miles of Essentials.
    /// </summary>
    public enum DistanceUnits
    {
        Kilometers
    }

    public class Location
    {
        private const double EarthRadiusKm = 6371;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double CalculateDistance(Location locationEnd, DistanceUnits units)
        {
            var deltaLat = ToRadians(locationEnd.Latitude - Latitude);
            var deltaLon = ToRadians(locationEnd.Longitude - Longitude);
            var a = Math.Pow(Math.Sin(deltaLat / 2), 2)
                + Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(locationEnd.Latitude)) * Math.Pow(Math.Sin(deltaLon / 2), 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}
