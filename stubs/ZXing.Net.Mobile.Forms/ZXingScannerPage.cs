// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage: a page that shows the app's overlay over the camera
// preview and, while it is on screen (IsScanning) and analyzing, raises OnScanResult (on a camera thread) for each
// code the camera reads. Its Android side (ZXing.Net.Mobile.Forms.Android) connects it to the phone's camera and
// holds no type named Platform: Xamarin.Essentials' Platform is meant where both are imported.
namespace ZXing.Net.Mobile.Forms
{
    using System;
    using Xamarin.Forms;
    using ZXing.Mobile;

    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        private IDisposable camera;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Options = options ?? new MobileBarcodeScanningOptions();
            Overlay = customOverlay;
            // The camera preview draws nothing here: the overlay is what the page shows.
            Content = customOverlay;
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }

        public View Overlay { get; }

        public bool IsAnalyzing { get; set; } = true;

        public bool IsScanning
        {
            get => camera != null;
            set
            {
                if (value && camera == null)
                {
                    camera = Android.CameraPreview.Start(this);
                }
                else if (!value && camera != null)
                {
                    camera.Dispose();
                    camera = null;
                }
            }
        }

        internal void RaiseScanResult(Result result)
        {
            if (IsAnalyzing)
            {
                OnScanResult?.Invoke(result);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    using System;
    using ZXing.Net.Mobile.Android;

    /// <summary>The scanner page's camera preview on the phone: the page looks through the phone's camera while it scans.</summary>
    internal static class CameraPreview
    {
        public static IDisposable Start(ZXingScannerPage page) => ScannerCamera.Attach(page.Options, page.RaiseScanResult);
    }
}
