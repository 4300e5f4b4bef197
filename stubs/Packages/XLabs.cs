// Stands in for XLabs.Platform's geolocation service interface (the platform class lives in stubs/Android).
namespace XLabs.Platform.Services.Geolocation
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }
    }
}
