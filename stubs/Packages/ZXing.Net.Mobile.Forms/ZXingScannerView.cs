// Stand-in for ZXing.Net.Mobile.Forms (not served): the scanner view. The camera is played by the host, which hands an
// image file to Scan; ZXing.Net decodes it and, while scanning, the result is reported as the camera's would be.
using SkiaSharp;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(ZXing.Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);

        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView), null);

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public ZXing.Result Result
        {
            get => (ZXing.Result)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        public ICommand ScanResultCommand
        {
            get => (ICommand)GetValue(ScanResultCommandProperty);
            set => SetValue(ScanResultCommandProperty, value);
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        public bool IsTorchOn { get; private set; }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        /// <summary>
        /// The camera sees the image in the file: while scanning, a barcode found in it becomes the Result and runs
        /// ScanResultCommand. Returns the barcode found, or null when not scanning or none is found.
        /// </summary>
        public ZXing.Result Scan(string imageFile)
        {
            if (!IsScanning)
                return null;
            ZXing.Result result;
            using (var decoded = SKBitmap.Decode(imageFile))
            using (var bitmap = decoded?.Copy(SKColorType.Bgra8888))
            {
                if (bitmap == null)
                    return null;
                var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                result = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate ?? false, Options = new DecodingOptions { TryHarder = true } }.Decode(source);
            }
            if (result == null)
                return null;
            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true)
                ScanResultCommand.Execute(result);
            return result;
        }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public int DelayBetweenAnalyzingFrames { get; set; }

        public int DelayBetweenContinuousScans { get; set; }

        public bool? AutoRotate { get; set; }
    }
}
