// Stands in for ZXing.Net.Mobile's Android set-up: the scanner page of stubs/Packages needs no camera, so
// neither the application nor the renderers need registering.
namespace ZXing.Mobile
{
    public static class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
