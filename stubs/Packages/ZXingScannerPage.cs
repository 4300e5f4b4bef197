// Stands in for ZXing.Net.Mobile.Forms' scanner page: this machine has no camera, so when the page appears it
// "scans" the text that the setting ROAM_QRCODE holds and raises it as a QR code result.
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            var text = Environment.GetEnvironmentVariable("ROAM_QRCODE");
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var result = new Result(text, Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE);
            Task.Run(() =>
            {
                if (IsScanning)
                {
                    OnScanResult?.Invoke(result);
                }
            });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
