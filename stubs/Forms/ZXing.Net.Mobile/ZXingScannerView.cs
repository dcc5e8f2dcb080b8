// Stand-in for ZXing.Net.Mobile.Forms 2.x (ZXingScannerView, ZXingDefaultOverlay) and ZXing.Mobile's
// MobileBarcodeScanningOptions. There is no camera: the device stand-in or a test hands the view
// what the camera sees, the text of a code (Deliver) or a frame that the served ZXing.Net decodes
// (DeliverFrame), and the view raises OnScanResult while it is scanning and analyzing.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>Null or empty: any format.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        public bool IsTorchOn
        {
            get { return (bool)GetValue(IsTorchOnProperty); }
            set { SetValue(IsTorchOnProperty, value); }
        }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>
        /// The camera sees a QR code holding text. False when the view is not scanning and
        /// analyzing, or QR codes are not among the formats asked for.
        /// </summary>
        public bool Deliver(string text)
        {
            return Raise(Allowed(BarcodeFormat.QR_CODE) ? new Result(text, null, null, BarcodeFormat.QR_CODE) : null);
        }

        /// <summary>
        /// The camera sees a frame of RGB24 pixels (3 bytes a pixel, rows top down); it is decoded
        /// with the formats asked for. False when nothing was raised.
        /// </summary>
        public bool DeliverFrame(byte[] rgb24, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing)
                return false;
            var reader = new BarcodeReaderGeneric();
            reader.Options.PossibleFormats = Options?.PossibleFormats?.Count > 0 ? Options.PossibleFormats : null;
            return Raise(reader.Decode(new RGBLuminanceSource(rgb24, width, height, RGBLuminanceSource.BitmapFormat.RGB24)));
        }

        private bool Allowed(BarcodeFormat format)
        {
            return Options?.PossibleFormats == null || Options.PossibleFormats.Count == 0 || Options.PossibleFormats.Contains(format);
        }

        private bool Raise(Result result)
        {
            if (result == null || !IsScanning || !IsAnalyzing || OnScanResult == null)
                return false;
            OnScanResult(result);
            return true;
        }
    }

    /// <summary>
    /// The texts over the camera picture; its labels bind to its own properties, so it is its own
    /// BindingContext.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty TopTextProperty =
            BindableProperty.Create(nameof(TopText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay), string.Empty);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        public ZXingDefaultOverlay()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var top = new Label { HorizontalTextAlignment = TextAlignment.Center };
            top.SetBinding(Label.TextProperty, nameof(TopText));
            var bottom = new Label { HorizontalTextAlignment = TextAlignment.Center };
            bottom.SetBinding(Label.TextProperty, nameof(BottomText));
            Children.Add(top, 0, 0);
            Children.Add(bottom, 0, 2);
        }

        public string TopText
        {
            get { return (string)GetValue(TopTextProperty); }
            set { SetValue(TopTextProperty, value); }
        }

        public string BottomText
        {
            get { return (string)GetValue(BottomTextProperty); }
            set { SetValue(BottomTextProperty, value); }
        }

        public bool ShowFlashButton
        {
            get { return (bool)GetValue(ShowFlashButtonProperty); }
            set { SetValue(ShowFlashButtonProperty, value); }
        }
    }
}
