// Stand-in for the Android parts of XLabs: the device (AndroidDevice, its display as the headless
// device has it, portrait), the ServiceStack JSON serializer (Json.NET does the work) and the
// HybridWebViewRenderer with its web view client. No page is loaded here.
using System;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;

namespace XLabs.Platform.Device
{
    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public IDisplay Display { get; } = new AndroidDisplay();

        public XLabs.Enums.Orientation Orientation => XLabs.Enums.Orientation.Portrait;

        sealed class AndroidDisplay : IDisplay
        {
            public int Height => (int)Xamarin.Forms.Device.Info.PixelScreenSize.Height;

            public int Width => (int)Xamarin.Forms.Device.Info.PixelScreenSize.Width;

            public double Scale => Xamarin.Forms.Device.Info.ScalingFactor;
        }
    }
}

namespace XLabs.Serialization.ServiceStack
{
    public class JsonSerializer : XLabs.Serialization.JsonNET.JsonSerializer
    {
    }
}

namespace XLabs.Forms.Controls
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        public static Func<HybridWebViewRenderer, Client> GetWebViewClientDelegate { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(Context);
                Control.SetWebViewClient(GetWebViewClient());
            }
            base.OnElementChanged(e);
        }

        protected virtual Client GetWebViewClient() => GetWebViewClientDelegate?.Invoke(this) ?? new Client(this);

        public class Client : WebViewClient
        {
            public Client(HybridWebViewRenderer renderer)
            {
                Renderer = renderer;
            }

            protected HybridWebViewRenderer Renderer { get; }
        }
    }
}
