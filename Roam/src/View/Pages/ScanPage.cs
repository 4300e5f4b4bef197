using System;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// The QR-code scanner. It stops at the first code it reads and hands it to the callback on
    /// the main thread; the callback closes the page.
    /// </summary>
    public class ScanPage : ZXingScannerPage
    {
        public ScanPage(Action<ZXing.Result> onResult)
        {
            OnScanResult += result =>
            {
                if (!IsScanning)
                    return;

                IsScanning = false;
                Device.BeginInvokeOnMainThread(() => onResult(result));
            };
        }
    }
}
