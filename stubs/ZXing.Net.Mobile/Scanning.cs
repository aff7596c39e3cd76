// Stand-in for ZXing.Net.Mobile without Xamarin.Forms: ZXing.Result, ZXing.Mobile.MobileBarcodeScanningOptions, and
// the camera a scanner looks through (ZXing.Net.Mobile.Android.ScannerCamera, fed by the launcher). The namespace
// ZXing.Net.Mobile.Android holds no type named Platform: Xamarin.Essentials' Platform is meant where both are imported.
namespace ZXing
{
    using System;

    public enum BarcodeFormat
    {
        /// <summary>
        /// Only QR codes exist in this stub, while the ZXing.Net enum lists many more formats.
        /// </summary>
        QR_CODE = 256,
    }

    public class Result
    {
        /// <summary>
        /// This Result carries no raw bytes or result points, unlike the ZXing.Net Result.
        /// </summary>
        public Result(string text, BarcodeFormat format)
        {
            Text = text;
            BarcodeFormat = format;
            Timestamp = DateTime.Now.Ticks;
        }

        public string Text { get; }

        public BarcodeFormat BarcodeFormat { get; }

        public long Timestamp { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>Milliseconds between two reads of a code while scanning goes on.</summary>
        public int DelayBetweenContinuousScans { get; set; } = 1000;
    }
}

namespace ZXing.Net.Mobile.Android
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Android.StandIn;
    using ZXing.Mobile;

    /// <summary>
    /// Not part of ZXing.Net.Mobile: the phone's camera as a scanner sees it. A scanner that scans attaches to it; a
    /// code shown to the camera (by the launcher) is read by each attached scanner again and again, every
    /// DelayBetweenContinuousScans, as long as the scanner stays attached (at most MaxReads times).
    /// </summary>
    public static class ScannerCamera
    {
        public const int MaxReads = 10;
        private static readonly List<Scanner> scanners = new List<Scanner>();

        /// <summary>A scanner starts looking through the camera; disposing the handle stops it.</summary>
        public static IDisposable Attach(MobileBarcodeScanningOptions options, Action<Result> onResult)
        {
            var scanner = new Scanner(options ?? new MobileBarcodeScanningOptions(), onResult);
            lock (scanners)
            {
                scanners.Add(scanner);
            }

            return scanner;
        }

        /// <summary>Holds a QR code with the text in front of the camera. False when no scanner looks.</summary>
        public static bool Show(string text)
        {
            Scanner[] looking;
            lock (scanners)
            {
                looking = scanners.ToArray();
            }

            Phone.Print("the camera sees a QR code: " + text);
            foreach (var scanner in looking)
            {
                _ = scanner.ReadAsync(text);
            }

            return looking.Length > 0;
        }

        private sealed class Scanner : IDisposable
        {
            private readonly MobileBarcodeScanningOptions options;
            private readonly Action<Result> onResult;
            private readonly CancellationTokenSource stopped = new CancellationTokenSource();

            public Scanner(MobileBarcodeScanningOptions options, Action<Result> onResult)
            {
                this.options = options;
                this.onResult = onResult;
            }

            public async Task ReadAsync(string text)
            {
                try
                {
                    for (var read = 0; read < MaxReads && !stopped.IsCancellationRequested; read++)
                    {
                        onResult(new Result(text, BarcodeFormat.QR_CODE));
                        await Task.Delay(Math.Max(0, options.DelayBetweenContinuousScans), stopped.Token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // The scanner stopped looking.
                }
            }

            public void Dispose()
            {
                lock (scanners)
                {
                    scanners.Remove(this);
                }

                stopped.Cancel();
            }
        }
    }
}
